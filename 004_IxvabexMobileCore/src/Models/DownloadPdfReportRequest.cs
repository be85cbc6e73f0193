/*
 * Carries a password, one selected test id, a list of included test ids and a timezone string.
 */
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Models
{
    public class DownloadPdfReportRequest
    {
        public string Password { get; set; }
        public int SelectedTestId { get; set; }
        public List<int> IncludedTestIds { get; set; }
        public string Timezone { get; set; }
    }
}
