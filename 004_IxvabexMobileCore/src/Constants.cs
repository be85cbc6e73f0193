/*
 * Holds fixed values for the whole app: timer intervals, motion-sensor thresholds, gravity values,
 * string keys for value converters, navigation and transitions, fixed UI text, and the ids and
 * titles of the built-in profile groups. Nothing here is computed at run time beyond the constant
 * expressions themselves.
 */
namespace Ixvabex.Mobile.Core
{
    public static class Constants
    {
        /// <summary>
        /// Declared static readonly rather than const; when true, the balance test skips motion
        /// capture and finishes its trial after a short delay.
        /// </summary>
        public static readonly bool IsDevMode = false;
		public const int SyncInterval = 30000;
        /// <summary>
        /// Intervals are in milliseconds, as the 60 * 1000 factors show: 12 * 60 * 60 * 1000 =
        /// 43,200,000, which is twelve hours.
        /// </summary>
        public const int AlertQueueInterval = 12 * 60 * 60 * 1000;

        /// <summary>
        /// 5 * 60 * 1000 = 300,000 ms, or five minutes; the two below work out to one minute and
        /// ten minutes.
        /// </summary>
        public const int TestSessionTimeoutInterval = 5 * 60 * 1000;
        public const int TestSessionInspectionTimeTimeoutInterval = 1 * 60 * 1000;
        public const int TestSessionMemoryTimeoutInterval = 10 * 60 * 1000;
        public const int PasscodeTimeoutInterval = 5000;
        public const int SettingRefreshInterval = 30000;
        public const int InitSettingRefreshInterval = 10000;

        public static double AccelerometerUpdateInterval { get; } = 0.01;
        public const double SimpleReactionAccelThreshold = 0.1;
        public const double SimpleReactionGyroThreshold = 1.0;
        public const double ImpulseControlAccelThreshold = 0.1;
        public const double InspectionTimeAccelThreshold = 0.2;
        public const double CuedStroopGyroThreshold = 1.0;
        public const double BacktrackAccelThreshold = 0.01;
        public const double BacktrackGyroThreshold = 0.03;
        /// <summary>
        /// Two gravity values exist side by side: Gravity is the standard 9.80665 with a negative
        /// sign, while MobileGravity is the rounded 9.81, also negative.
        /// </summary>
        public const double MobileGravity = -9.81;
        public const double Gravity = -9.80665;

        /// <summary>
        /// Each key string below is identical to the name of its constant.
        /// </summary>
        public const string BoolNegationValueConverter = "BoolNegation";
        public const string TrueNumberValueConverter = "TrueNumber";
        public const string UIImageValueConverter = "UIImage";

        public const string NavigationModeKey = "NavigationModeKey";
        public const string NavigationModeClearStack = "NavigationModeClearStack";

        public const string TransitionModeKey = "TransitionModeKey";
        public const string TransitionModeAppear = "TransitionModeAppear";
        public const string TransitionModeAppearAnimated = "TransitionModeAppearAnimated";
        public const string TransitionModeModalAppearDefault = "TransitionModeModalAppearDefault";
        public const string TransitionModeModalAppearOverFullscreen = "TransitionModeModalAppearOverFullscreen";
        public const string TransitionModeModalAppearPopover = "TransitionModeModalAppearPopover";
        public const string TransitionModeModalAppearFullscreen = "TransitionModeModalAppearFullscreen";
        public const string TransitionModeModalAppearAnimatedOverFullscreen = "TransitionModeModalAppearAnimatedOverFullscreen";
        public const string TransitionModeModalAppearAnimatedPopover = "TransitionModeModalAppearAnimatedPopover";
        public const string TransitionModeModalAppearAnimatedFullscreen = "TransitionModeModalAppearAnimatedFullscreen";
        public const string TransitionModeModalDisappear = "TransitionModeModalDisappear";
        public const string TransitionModeModalDisappearAnimated = "TransitionModeModalDisappearAnimated";
        public const string TransitionModeSetRootViewController = "TransitionModeSetRootViewController";
        public const string TransitionModeSetRootViewControllerNoNavigation = "TransitionModeSetRootViewControllerNoNavigation";

        public const string TapToSelectMessage = "Tap to select";
        public const string UnknownPercentileLabel = "– –";
        public const string PasswordMask = "**********";

        /// <summary>
        /// The built-in groups use distinct negative ids, each paired with the title shown for it.
        /// </summary>
        public const int AllProfilesGroupId = -1;
        public const string AllProfilesTitle = "All Profiles";
        public const int FlaggedProfilesGroupId = -2;
        public const string FlaggedProfilesTitle = "Flagged Profiles";
        public const int InconsistentProfilesGroupId = -3;
        public const string InconsistentProfilesTitle = "Profiles With Incomplete Baseline";

        public const string UnexpectedErrorMessage = "An unexpected error occurred. Please try again. If the issue persists, please contact Ixvabex support.";
    }
}
