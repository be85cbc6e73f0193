/*
 * Lists ids with an exclude flag plus profile and profile test ids, with lowercase property names.
 */
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Models
{
    public class UpdateIsExcludedModel
    {
        public List<int> ids { get; set; }
        public bool shouldExclude { get; set; }
        public int profileId { get; set; }
        public int profileTestId { get; set; }
    }
}
