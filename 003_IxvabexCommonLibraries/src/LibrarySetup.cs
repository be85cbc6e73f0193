using System;

namespace Ixvabex.Common.Libraries
{
    /// <summary>
    /// This class is used to set up the library
    /// </summary>
    public static class LibrarySetup
    {
        /// <summary>
        /// The logger is held in a static field, so the last call applies to the whole process and
        /// passing null turns logging off.
        /// </summary>
        public static void SetStaticLogger(Action<Exception> logFunction)
        {
            StaticLogger.SetLogLoaderFunction(logFunction);
        }
    }
}
