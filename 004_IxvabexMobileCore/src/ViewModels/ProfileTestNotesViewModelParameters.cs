/*
 * Parameter object whose values ProfileTestNotesViewModel.Prepare copies into its own properties.
 */
namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ProfileTestNotesViewModelParameters
    {
        public string ProfileTestUniqueId { get; set; }
        public string Notes { get; set; }
        public int ProfileId { get; set; }
    }
}
