/*
 * Models an operation outcome: success is ErrorType None, and anything else is a failure. Static
 * factories build both the untyped and the generic Result<T>. MissingProperty and ValidationError
 * both end in Failure with the Validation type. ErrorMessage hides any message on success and
 * supplies a generic fallback when a failure carries none.
 */
namespace Ixvabex.Mobile.Core.Utils.Result
{
    public class Result
    {
        public static Result Success() => new Result(ResultErrorType.None);
        public static Result<T> Success<T>(T response) => new Result<T>(response);

        public static Result Failure(ResultErrorType errorType, string errorMessage = null) => new Result(errorType, errorMessage);
        public static Result<T> Failure<T>(ResultErrorType errorType, string errorMessage = null) => new Result<T>(errorType, errorMessage);

        /// <summary>
        /// For example, MissingProperty("Email") yields a Validation failure with the message
        /// "Email is required."
        /// </summary>
        public static Result MissingProperty(string propertyName) => ValidationError(propertyName + " is required.");
        public static Result<T> MissingProperty<T>(string propertyName) => ValidationError<T>(propertyName + " is required.");

        public static Result ValidationError(string message) => Failure(ResultErrorType.Validation, message);
        public static Result<T> ValidationError<T>(string message) => Failure<T>(ResultErrorType.Validation, message);

        private readonly string _errorMessage;

        /// <summary>
        /// The constructor is protected, so results are created through the static factories or a
        /// derived type.
        /// </summary>
        protected Result(ResultErrorType errorType, string errorMessage = null)
        {
            ErrorType = errorType;
            _errorMessage = errorMessage;
        }

        public ResultErrorType ErrorType { get; }

        public bool IsSuccess => ErrorType == ResultErrorType.None;

        public bool IsFailure => !IsSuccess;

        public bool IsValidationError => ErrorType == ResultErrorType.Validation;

        public string ErrorMessage
        {
            get
            {
                // Success is judged only by ErrorType. A message passed together with
                // ResultErrorType.None is therefore never shown.
                if (IsSuccess) return null;
                // Because of this fallback, a failure's ErrorMessage is never null.
                return _errorMessage ?? "An unexpected error occurred. Please try again. If the issue persists, please contact Brightline support.";
            }
        }
    }
}
