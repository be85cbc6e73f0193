/*
 * Holds one flag saying whether the flow is proceeding to a test.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class ShowTestResponse
    {
        public bool IsProceedingToTest { get; set; }
    }
}
