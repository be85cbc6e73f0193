/*
 * Converts an untyped Result to Result<T>, keeping its error type and message. A successful result
 * gets default(T) as its value.
 */
namespace Ixvabex.Mobile.Core.Utils.Result
{
    public static class ResultExtensions
    {
        public static Result<T> ToResult<T>(this Result result)
        {
            return result.IsSuccess ? 
                Result.Success(default(T)) : 
                Result.Failure<T>(result.ErrorType, result.ErrorMessage);
        }
    }
}
