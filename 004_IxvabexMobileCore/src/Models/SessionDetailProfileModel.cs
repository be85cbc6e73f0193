/*
 * Extends the basic profile detail shape with web averages, profile detail, a test list and other
 * session codes; CompletedOn carries an offset while CurrentDate is a plain DateTime.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using System.Collections.Generic;
    using Ixvabex.Mobile.Core.Entities;
    using Ixvabex.Common.Libraries.WebViews;

    public class SessionDetailProfileModel
    {
        public int ProfileId { get; set; }
        public string ProfileFirstName { get; set; }
        public string ProfileLastName { get; set; }
        public DateTimeOffset CompletedOn { get; set; }
        public WebAveragesContainer Averages { get; set; }
        public WebProfileDetail WebProfileDetail { get; set; }
        public List<WebProfileTest> Tests { get; set; }
        public List<string> OtherSessionCodes { get; set; }
        public DateTime CurrentDate { get; set; }
    }
}
