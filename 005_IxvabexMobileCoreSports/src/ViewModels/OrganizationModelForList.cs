/*
 * Holds an organization's id and name with its profile and group counts as plain settable
 * properties, without behavior.
 */
using Ixvabex.Mobile.Core;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class OrganizationModelForList
    {
        public int OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public int ProfileCount { get; set; }
        public int GroupCount { get; set; }
    }
}
