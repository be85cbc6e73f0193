/*
 * Adds a value to the base result; the value constructor passes ResultErrorType.None to the base,
 * while error results leave the value at its default.
 */
using System;

namespace Ixvabex.Mobile.Core.Utils.Result
{
    public class Result<T> : Result
    {
        readonly T _value;

        protected internal Result(T val) : base(ResultErrorType.None) => _value = val;

        protected internal Result(ResultErrorType errorType, string errorMessage = null) : base(errorType, errorMessage) { }

        public T Value
        {
            get
            {
                // When IsSuccess is false, Value throws rather than handing back that default.
                if (!IsSuccess) throw new InvalidOperationException();
                return _value;
            }
        }
    }
}
