/*
 * Codes for the activity stored in AccountActivityLog.ActivityTypeId. The aliases below reuse
 * existing numbers, so they compare equal to their targets and add no stored values, and ToString
 * on such a value may return any of its names.
 */
namespace Ixvabex.Mobile.Core.Entities
{
    public enum AccountActivityType
    {
        ViewProfile = 1,
        DownloadProfilePdf = 2,
        EditProfile = 3,
        ViewAccountProfile = 4,
        TakeTest = 5,
        ViewGroup = 6,
        ViewDashboard = 7,
        ViewTestResult = 8,
        ViewBaselineSessionDetails = 9,
        BaselinesTabClicked = 10,

        // Other names for the same activities.
        ProfileView = ViewProfile,
        ViewedProfile = ViewProfile,
        PatientProfileViewed = ViewProfile,
        DownloadPdfReport = DownloadProfilePdf,
        TestDownloadedPdf = DownloadProfilePdf
    }
}
