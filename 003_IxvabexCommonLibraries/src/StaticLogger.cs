using System;

namespace Ixvabex.Common.Libraries
{
    /// <summary>
    /// This class holds Action objects for logging if data has been
    /// properly set up
    /// </summary>
    static class StaticLogger
    {
        private static Action<Exception> _loggerFunction = null;
        public static void SetLogLoaderFunction(Action<Exception> function)
        {
            _loggerFunction = function;
        }

        /// <summary>
        /// This will try and log the exception (and catch any error if there is one)
        /// </summary>
        /// <param name="ex">The exception.</param>
        public static void TryLogException(Exception ex)
        {
            // Errors thrown by the logger are swallowed, so logging never raises an exception to
            // the caller.
            try
            {
                if (_loggerFunction != null)
                    _loggerFunction(ex);
            }
            catch (Exception)
            {
                // log failed as well, don't throw error anywhere
            }
        }
    }
}
