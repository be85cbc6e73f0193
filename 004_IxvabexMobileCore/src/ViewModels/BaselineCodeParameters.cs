/*
 * Holds an optional selected profile id passed as a parameter.
 */
namespace Ixvabex.Mobile.Core.ViewModels
{
    public class BaselineCodeParameters
    {
        public int? SelectedProfileId { get; set; }
    }
}
