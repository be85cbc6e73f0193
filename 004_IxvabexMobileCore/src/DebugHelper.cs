using System;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core
{
    public class DebugHelper
    {
        /// <summary>
        /// Sends the exception to the crash service only outside production unless trackInProd is
        /// set; any failure here, including resolving the environment, is swallowed so reporting
        /// never throws.
        /// </summary>
        public static void DebugException(Exception e, bool trackInProd = false)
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

        public DebugHelper() { }

    }
}
