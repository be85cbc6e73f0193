using System;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core
{
    public static class DebugHelper
    {
        /// <summary>
        /// Sends the exception to the crash service only outside production unless trackInProd is
        /// set; any failure here, including resolving the environment, is swallowed so reporting
        /// never throws. showDebuggerException is taken from callers and changes nothing.
        /// </summary>
        public static void DebugException(this Exception e, bool trackInProd = false, bool showDebuggerException = false)
        {
            try
            {
                var _appEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
                if (trackInProd || !_appEnvironment.IsTargetingProd)
                {
                    Crashes.TrackError(e);
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
