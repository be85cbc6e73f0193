/*
 * Plain data holders for the dashboard: one carries the first-sync flag, organization name,
 * account name and account type id, and the other carries the profile, group and test counts.
 */
namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class DashboardDataModel
    {
        public bool IsFirstSyncComplete { get; set; }

        public string OrganizationName { get; set; }

        public string AccountFirstName { get; set; }

        public string AccountLastName { get; set; }


        public int AccountTypeId { get; set; }
    }

    public class DashboardStatsModel
    {
        public int ProfileCount { get; set; }

        public int GroupCount { get; set; }

        public int TestCount { get; set; }
    }




}
