using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Droid.Implementations.Managers
{
    /// <summary>
    /// The motion manager the original reaction test resolves; it reads the sensors as MotionManager
    /// does.
    /// </summary>
    public class MotionManager_Original : MotionManager, IMotionManager_Original
    {
    }
}
