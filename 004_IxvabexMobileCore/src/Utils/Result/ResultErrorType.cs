/*
 * Error kinds; None is 0, so a default value means no error.
 */
namespace Ixvabex.Mobile.Core.Utils.Result
{
    public enum ResultErrorType
    {
        None = 0,
        Unauthorized = 1,
        Validation = 2,
        Unexpected = 3
    }
}
