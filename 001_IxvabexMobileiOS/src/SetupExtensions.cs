/*
 * Registers the iOS implementations of the core manager interfaces in the MvvmCross container.
 */
using Acr.UserDialogs;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.iOS.Implementations.Managers;

namespace Ixvabex.Mobile.iOS
{
    public static class SetupExtensions
    {
        public static void RegisterManagers(this MvvmCross.IoC.IMvxIoCProvider mvxIoC)
        {
            // The factory defers reading UserDialogs.Instance until the first resolve.
            mvxIoC.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);

            // RegisterType yields a new ShareManager on each resolve.
            mvxIoC.RegisterType<IShareManager, ShareManager>();

            // These singletons are built now, during registration.
            mvxIoC.RegisterSingleton<IMotionManager>(new MotionManager());
            mvxIoC.RegisterSingleton<IMotionManager_Original>(new MotionManager_Original());
            mvxIoC.RegisterSingleton<IDeviceManager>(new DeviceManager());

            mvxIoC.RegisterSingleton<IHudManager>(new HudManager());
        }
    }
}
