/*
 * Holds a selected test id and a list of included test ids, with no password or timezone.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System.Collections.Generic;

    public class DownloadTestPdfRequestModel
    {
        public int SelectedTestId { get; set; }
        public List<int> IncludedTestIds { get; set; }
    }
}
