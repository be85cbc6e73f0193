/*
 * Supplies the Sports app's IColorSetting palette as hex strings without a leading '#'.
 * Application.Main installs an instance as ColorSettings.Instance before UIKit starts, and
 * AppDelegate turns NavBarColor and PrimaryColorHex into navigation bar colours and shadow images.
 */
using Ixvabex.Mobile.iOS.Implementations;

namespace Ixvabex.Mobile.iOS.Sports.Implementations
{
    public class SportsColors : IColorSetting
    {
        public string PrimaryColorHex  => "00D5FE";
        public string NavBarColor  => "333333";
        public string EventColorHex  => "FFBA79";
        public string ControlTrimColorHex  => "2CAFD2";
        public string AccentColorHex => "FCC876";
        public string TableCellColor  => "676767";
        public string TableCellLighterColor  => "AAAAAA";
        
        
        public string ViewBackgroundColorHex  => "F8F8F8";
        public string ViewLightGreyBackgroundColorHex => "";
        public string UnsyncedTestsBadgeColor => "FF3B30";

        public string MoreTabExitSharedColor => "E0E0E0";

        public string LightBlueGreenColor => "65CDBE";
        public string DarkBlueGreenColor => "2B9182";
    }
}
