/*
 * Holds a single error Message string and no other fields.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class ApiError
    {
        public string Message { get; set; }
    }
}
