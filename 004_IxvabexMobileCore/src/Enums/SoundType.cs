/*
 * Sounds that IDeviceManager.PlaySound accepts, numbered from 0.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum SoundType
    {
        CountdownTick = 0,
        CountdownEnd = 1,
        TestPing = 2,
        TestFinished = 3,
        Tink = 4,
        Initial = 5,
        PositiveEffectSound = 6,
        Metronome = 7
    }
}
