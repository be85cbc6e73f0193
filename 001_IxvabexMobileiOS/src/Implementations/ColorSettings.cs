/*
 * Holds one process-wide color theme: a static field that other code assigns, and an interface
 * that exposes each named color as a string.
 */
namespace Ixvabex.Mobile.iOS.Implementations
{
    public static class ColorSettings
    {
        /// <summary>
        /// This field is mutable and starts as null, so reading a color through it before
        /// assignment throws a NullReferenceException.
        /// </summary>
        public static IColorSetting Instance;
    }

    public interface IColorSetting
    {
        string PrimaryColorHex { get; }
        string NavBarColor { get; }
        string EventColorHex { get; }
        string ControlTrimColorHex { get; }
        string AccentColorHex { get; }
        string TableCellColor { get; }
        string TableCellLighterColor { get; }
        string ViewBackgroundColorHex { get; }
        string ViewLightGreyBackgroundColorHex { get; }
        string UnsyncedTestsBadgeColor { get; }
        string MoreTabExitSharedColor { get; }
        string LightBlueGreenColor { get; }
        string DarkBlueGreenColor { get; }
    }
}
