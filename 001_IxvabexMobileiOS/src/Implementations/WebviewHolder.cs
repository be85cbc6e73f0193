/*
 * Keeps one lazily created web view per app screen, so each page can start loading in the
 * background before it is shown and can then be reused. Each property getter returns its cached
 * view while that view still reports itself undisposed. Otherwise it calls PreloadWebView, which
 * builds a transparent view, starts loading either a bundled HTML page or an http(s) URL, and
 * inserts the view at the back of the key window; the getter then adjusts scrolling and, for some
 * screens, makes the view visible. The Clear methods detach a view and drop its cache entry, so
 * the next read loads it again. GetSamlLoginWebview replaces its view on every call, and
 * GetStaticPopupWebView never caches. All views are UIKit objects, so these members belong on the
 * main thread.
 */
using System;
using CoreGraphics;
using Foundation;
using MvvmCross;
using Ixvabex.Mobile.Core.Features.TestSettingsFeature;
using Ixvabex.Mobile.Core.Services;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Implementations
{
    /// <summary>
    /// Holds no view until a property is read: every cached field starts null and is filled only by
    /// its own getter.
    /// </summary>
    public class WebViewHolder
    {
        public WebViewHolder()
        {
            // The environment service is taken from the MvvmCross container at construction, so
            // IAppEnvironment has to be resolvable there before a holder is created; the getters
            // later read IsImpairment from it.
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
        }
        /// <summary>
        /// Public and writable, so the environment can be swapped after construction. Getters read
        /// IsImpairment each time they build a new view, not when the holder is built.
        /// </summary>
        public IAppEnvironment AppEnvironment;

        /// <summary>
        /// Null until first access, and null again after ClearProfileTestWebView.
        /// </summary>
        IxvabexWKWebView _profileTestWebView;
        public IxvabexWKWebView ProfileTestWebView
        {
            get
            {
                try
                {
                    // The cached view is reused only while it exists and is not disposed. This
                    // getter catches only ObjectDisposedException from that check and turns it
                    // into a rebuild; any other exception escapes to the caller.
                    if (_profileTestWebView != null && !_profileTestWebView.IsDisposed)
                        return _profileTestWebView;
                }
                catch (ObjectDisposedException) { }
                // The page path is fixed now from IsImpairment: true loads the readycheck profile
                // test page, false the sway one. The cached view keeps that page until it is
                // cleared, even if the flag changes later.
                _profileTestWebView = PreloadWebView("ProfileTestWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckprofiletest" : "WebViews/dist/swaynewprofiletest", false);
                // PreloadWebView returns null when there is no key window. The field then stays
                // null, so the next read tries again rather than caching a failure.
                if (_profileTestWebView == null)
                    return null;
                // PreloadWebView turns bounce and scrolling off, so this screen switches both back
                // on.
                _profileTestWebView.ScrollView.Bounces = true;
                _profileTestWebView.ScrollView.ScrollEnabled = true;
                // Alpha goes from 0 to 1 only here, on a freshly built view; a view returned from
                // the cache keeps whatever alpha it has at that moment.
                _profileTestWebView.Alpha = 1;
                return _profileTestWebView;
            }
        }

        IxvabexWKWebView _organizationSurveysWebView;
        public IxvabexWKWebView OrganizationSurveysWebView
        {
            get
            {
                try
                {
                    // Any exception from the disposal check is swallowed here, not only
                    // ObjectDisposedException, and leads to a rebuild; the remaining getters use
                    // the same broad catch.
                    if (_organizationSurveysWebView != null && !_organizationSurveysWebView.IsDisposed)
                    {
                        return _organizationSurveysWebView;
                    }
                }
                catch (Exception ex) { }
                // This getter does no null check and changes neither scrolling nor alpha. A new
                // view therefore keeps PreloadWebView's defaults (alpha 0, no bounce, no
                // scrolling), and a null result is returned as is.
                _organizationSurveysWebView = PreloadWebView("OrganizationSurveysWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readychecksurvey" : "WebViews/dist/index", true);
                return _organizationSurveysWebView;
            }
        }


        IxvabexWKWebView _profileWebView;
        public IxvabexWKWebView ProfileWebView
        {
            get
            {
                try
                {
                    if (_profileWebView != null && !_profileWebView.IsDisposed)
                        return _profileWebView;
                }
                catch (Exception ex) { }

                // Fixed path, not affected by IsImpairment.
                _profileWebView = PreloadWebView("ProfileWebView", "WebViews/dist/swaynewprofile", false);
                if (_profileWebView == null)
                    return null;
                // Made visible only at creation. Clearing and reading again gives a fresh view
                // with alpha 1 and scrolling enabled.
                _profileWebView.Alpha = 1;
                _profileWebView.ScrollView.Bounces = true;
                _profileWebView.ScrollView.ScrollEnabled = true;
                return _profileWebView;
            }
        }

        IxvabexWKWebView _manageProfileWebView;
        public IxvabexWKWebView ManageProfileWebView
        {
            get
            {
                try
                {
                    if (_manageProfileWebView != null && !_manageProfileWebView.IsDisposed)
                        return _manageProfileWebView;
                }
                catch (Exception ex) { }

                // Fixed path, not affected by IsImpairment.
                _manageProfileWebView = PreloadWebView("ManageProfileWebView", "WebViews/dist/swaymanageprofile", false);
                _manageProfileWebView.Alpha = 1;
                _manageProfileWebView.ScrollView.Bounces = true;
                _manageProfileWebView.ScrollView.ScrollEnabled = true;
                return _manageProfileWebView;
            }
        }

        IxvabexWKWebView _testBuilderWebView;
        public IxvabexWKWebView TestBuilderWebView
        {
            get
            {
                try
                {
                    if (_testBuilderWebView != null && !_testBuilderWebView.IsDisposed)
                        return _testBuilderWebView;
                }
                catch (Exception ex) { }

                // The builder getters from here through EventManagerWebView share one shape: a
                // fixed path, a null check, then alpha 1 with scrolling and bounce on.
                _testBuilderWebView = PreloadWebView("TestBuilderWebView", "WebViews/dist/testbuilder", false);
                if (_testBuilderWebView == null)
                    return null;
                _testBuilderWebView.Alpha = 1;
                _testBuilderWebView.ScrollView.Bounces = true;
                _testBuilderWebView.ScrollView.ScrollEnabled = true;
                return _testBuilderWebView;
            }
        }

        IxvabexWKWebView _codeBuilderWebView;
        public IxvabexWKWebView CodeBuilderWebView
        {
            get
            {
                try
                {
                    if (_codeBuilderWebView != null && !_codeBuilderWebView.IsDisposed)
                        return _codeBuilderWebView;
                }
                catch (Exception ex) { }

                // Same pattern as the test builder, loading the code builder page.
                _codeBuilderWebView = PreloadWebView("CodeBuilderWebView", "WebViews/dist/codebuilder", false);
                if (_codeBuilderWebView == null)
                    return null;
                _codeBuilderWebView.Alpha = 1;
                _codeBuilderWebView.ScrollView.Bounces = true;
                _codeBuilderWebView.ScrollView.ScrollEnabled = true;
                return _codeBuilderWebView;
            }
        }

        IxvabexWKWebView _protocolBuilderWebView;
        public IxvabexWKWebView ProtocolBuilderWebView
        {
            get
            {
                try
                {
                    if (_protocolBuilderWebView != null && !_protocolBuilderWebView.IsDisposed)
                        return _protocolBuilderWebView;
                }
                catch (Exception ex) { }

                // Same pattern, loading the protocol builder page.
                _protocolBuilderWebView = PreloadWebView("ProtocolBuilderWebView", "WebViews/dist/protocolbuilder", false);
                if (_protocolBuilderWebView == null)
                    return null;
                _protocolBuilderWebView.Alpha = 1;
                _protocolBuilderWebView.ScrollView.Bounces = true;
                _protocolBuilderWebView.ScrollView.ScrollEnabled = true;
                return _protocolBuilderWebView;
            }
        }

        IxvabexWKWebView _eventBuilderWebView;
        public IxvabexWKWebView EventBuilderWebView
        {
            get
            {
                try
                {
                    if (_eventBuilderWebView != null && !_eventBuilderWebView.IsDisposed)
                        return _eventBuilderWebView;
                }
                catch (Exception ex) { }

                // Same pattern, loading the event builder page.
                _eventBuilderWebView = PreloadWebView("EventBuilderWebView", "WebViews/dist/eventbuilder", false);
                if (_eventBuilderWebView == null)
                    return null;
                _eventBuilderWebView.Alpha = 1;
                _eventBuilderWebView.ScrollView.Bounces = true;
                _eventBuilderWebView.ScrollView.ScrollEnabled = true;
                return _eventBuilderWebView;
            }
        }

        IxvabexWKWebView _eventManagerWebView;
        public IxvabexWKWebView EventManagerWebView
        {
            get
            {
                try
                {
                    if (_eventManagerWebView != null && !_eventManagerWebView.IsDisposed)
                        return _eventManagerWebView;
                }
                catch (Exception ex) { }

                // Same pattern, loading the event manager page.
                _eventManagerWebView = PreloadWebView("EventManagerWebView", "WebViews/dist/eventmanager", false);
                if (_eventManagerWebView == null)
                    return null;
                _eventManagerWebView.Alpha = 1;
                _eventManagerWebView.ScrollView.Bounces = true;
                _eventManagerWebView.ScrollView.ScrollEnabled = true;
                return _eventManagerWebView;
            }
        }

        IxvabexWKWebView _preTestInstructionsWebView;
        public IxvabexWKWebView PreTestInstructionsWebview
        {
            get
            {
                try
                {
                    if (_preTestInstructionsWebView != null && !_preTestInstructionsWebView.IsDisposed)
                        return _preTestInstructionsWebView;
                }
                catch (Exception ex) { }

                // Fixed path. The name passed to PreloadWebView is spelled WebView, while the
                // property is spelled Webview.
                _preTestInstructionsWebView = PreloadWebView("PreTestInstructionsWebView", "WebViews/dist/pretestinstructions", false);
                if (_preTestInstructionsWebView == null)
                    return null;
                _preTestInstructionsWebView.Alpha = 1;
                // Bounce and scrolling both stay off, matching PreloadWebView's defaults, so the
                // page is visible at alpha 1 but the user cannot scroll it.
                _preTestInstructionsWebView.ScrollView.Bounces = false;
                _preTestInstructionsWebView.ScrollView.ScrollEnabled = false;
                return _preTestInstructionsWebView;
            }
        }

        IxvabexWKWebView _hardwareCalibrationWebView;
        public IxvabexWKWebView HardwareCalibrationWebView
        {
            get
            {
                try
                {
                    if (_hardwareCalibrationWebView != null && !_hardwareCalibrationWebView.IsDisposed)
                        return _hardwareCalibrationWebView;
                }
                catch (Exception ex) { }

                _hardwareCalibrationWebView = PreloadWebView("HardwareCalibrationWebView", "WebViews/dist/hardwarecalibration", false);
                if (_hardwareCalibrationWebView == null)
                    return null;
                _hardwareCalibrationWebView.Alpha = 1;
                // Scrolls but does not bounce at the edges.
                _hardwareCalibrationWebView.ScrollView.Bounces = false;
                _hardwareCalibrationWebView.ScrollView.ScrollEnabled = true;
                return _hardwareCalibrationWebView;
            }
        }

        IxvabexWKWebView _dashboardWebView;
        public IxvabexWKWebView DashboardWebView
        {
            get
            {
                try
                {
                    if (_dashboardWebView != null && !_dashboardWebView.IsDisposed)
                        return _dashboardWebView;
                }
                catch (Exception ex) { }

                // From here the IsImpairment-dependent screens leave alpha at 0 from
                // PreloadWebView; this getter never makes the view visible, it only enables
                // scrolling.
                _dashboardWebView = PreloadWebView("DashboardWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckdashboard" : "WebViews/dist/swaydashboard", true);

                if (_dashboardWebView == null)
                    return null;

                _dashboardWebView.ScrollView.Bounces = true;
                _dashboardWebView.ScrollView.ScrollEnabled = true;
                return _dashboardWebView;
            }
        }

        IxvabexWKWebView _sessionsWebView;
        public IxvabexWKWebView SessionsWebView
        {
            get
            {
                try
                {
                    if (_sessionsWebView != null && !_sessionsWebView.IsDisposed)
                        return _sessionsWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment when the view is created; alpha is left at 0.
                _sessionsWebView = PreloadWebView("SessionsWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readychecksessions" : "WebViews/dist/swaysessions", true);

                if (_sessionsWebView == null)
                    return null;

                _sessionsWebView.ScrollView.Bounces = true;
                _sessionsWebView.ScrollView.ScrollEnabled = true;
                return _sessionsWebView;
            }
        }

        IxvabexWKWebView _sessionDetailWebView;
        public IxvabexWKWebView SessionDetailWebView
        {
            get
            {
                try
                {
                    if (_sessionDetailWebView != null && !_sessionDetailWebView.IsDisposed)
                        return _sessionDetailWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation; the cached detail view keeps that page
                // until ClearSessionDetailWebView runs.
                _sessionDetailWebView = PreloadWebView("SessionDetailWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readychecksessiondetail" : "WebViews/dist/swaysessiondetail", true);

                if (_sessionDetailWebView == null)
                    return null;

                _sessionDetailWebView.ScrollView.Bounces = true;
                _sessionDetailWebView.ScrollView.ScrollEnabled = true;
                return _sessionDetailWebView;
            }
        }
        IxvabexWKWebView _multiFactorAuthWebView;
        public IxvabexWKWebView MultiFactorAuthWebView
        {
            get
            {
                try
                {
                    if (_multiFactorAuthWebView != null && !_multiFactorAuthWebView.IsDisposed)
                        return _multiFactorAuthWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation; alpha is left at 0, and scrolling and
                // bounce are enabled.
                _multiFactorAuthWebView = PreloadWebView("MultiFactorAuthWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckmultifactorauth" : "WebViews/dist/swaymultifactorauth", true);

                if (_multiFactorAuthWebView == null)
                    return null;

                _multiFactorAuthWebView.ScrollView.Bounces = true;
                _multiFactorAuthWebView.ScrollView.ScrollEnabled = true;
                return _multiFactorAuthWebView;
            }
        }

        IxvabexWKWebView _changePasswordWebView;
        public IxvabexWKWebView ChangePasswordWebView
        {
            get
            {
                try
                {
                    if (_changePasswordWebView != null && !_changePasswordWebView.IsDisposed)
                        return _changePasswordWebView;
                }
                catch (Exception ex) { }

                // Fixed path, unlike the neighbouring screens; alpha is left at 0.
                _changePasswordWebView = PreloadWebView("ChangePasswordWebView", "WebViews/dist/changepassword", true);

                if (_changePasswordWebView == null)
                    return null;

                _changePasswordWebView.ScrollView.Bounces = true;
                _changePasswordWebView.ScrollView.ScrollEnabled = true;
                return _changePasswordWebView;
            }
        }
        IxvabexWKWebView _testSettingsWebView;
        public IxvabexWKWebView TestSettingsWebView
        {
            get
            {
                try
                {
                    if (_testSettingsWebView != null && !_testSettingsWebView.IsDisposed)
                        return _testSettingsWebView;
                }
                catch (Exception ex) { }

                // Fixed path. The view is not made visible here, only scrollable.
                _testSettingsWebView = PreloadWebView("TestSettingsWebView", "WebViews/dist/testsettings", true);

                if (_testSettingsWebView == null)
                    return null;

                _testSettingsWebView.ScrollView.Bounces = true;
                _testSettingsWebView.ScrollView.ScrollEnabled = true;
                return _testSettingsWebView;
            }
        }
        IxvabexWKWebView _manageSessionWebView;
        public IxvabexWKWebView ManageSessionWebView
        {
            get
            {
                try
                {
                    if (_manageSessionWebView != null && !_manageSessionWebView.IsDisposed)
                        return _manageSessionWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation. None of the Clear methods below resets
                // this field, so once built it lives until it reports itself disposed.
                _manageSessionWebView = PreloadWebView("ManageSessionWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckmanagesession" : "WebViews/dist/swaymanagesession", true);

                if (_manageSessionWebView == null)
                    return null;

                _manageSessionWebView.ScrollView.Bounces = true;
                _manageSessionWebView.ScrollView.ScrollEnabled = true;
                return _manageSessionWebView;
            }
        }

        IxvabexWKWebView _profilesListWebView;
        public IxvabexWKWebView ProfilesListWebView
        {
            get
            {
                try
                {
                    if (_profilesListWebView != null && !_profilesListWebView.IsDisposed)
                        return _profilesListWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment; on a null result the field stays null and the next
                // read retries.
                _profilesListWebView = PreloadWebView("ProfilesListWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckprofileslist" : "WebViews/dist/swayprofileslist", true);
                if (_profilesListWebView == null)
                    return null;
                _profilesListWebView.ScrollView.Bounces = true;
                _profilesListWebView.ScrollView.ScrollEnabled = true;
                return _profilesListWebView;
            }
        }

        IxvabexWKWebView _individualProfilesListWebView;
        public IxvabexWKWebView IndividualProfilesListWebView
        {
            get
            {
                try
                {
                    if (_individualProfilesListWebView != null && !_individualProfilesListWebView.IsDisposed)
                        return _individualProfilesListWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation. None of the Clear methods resets this
                // field.
                _individualProfilesListWebView = PreloadWebView("IndividualProfilesListWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckindividualprofileslist" : "WebViews/dist/swayindividualprofileslist", true);
                if (_individualProfilesListWebView == null)
                    return null;
                _individualProfilesListWebView.ScrollView.Bounces = true;
                _individualProfilesListWebView.ScrollView.ScrollEnabled = true;
                return _individualProfilesListWebView;
            }
        }

        IxvabexWKWebView _shareProfileWebView;
        public IxvabexWKWebView ShareProfileWebView
        {
            get
            {
                try
                {
                    if (_shareProfileWebView != null && !_shareProfileWebView.IsDisposed)
                        return _shareProfileWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation. None of the Clear methods resets this
                // field.
                _shareProfileWebView = PreloadWebView("ShareProfileWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckshareprofile" : "WebViews/dist/swayshareprofile", true);
                if (_shareProfileWebView == null)
                    return null;
                _shareProfileWebView.ScrollView.Bounces = true;
                _shareProfileWebView.ScrollView.ScrollEnabled = true;
                return _shareProfileWebView;
            }
        }

        IxvabexWKWebView _shareCodeWebView;
        public IxvabexWKWebView ShareCodeWebView
        {
            get
            {
                try
                {
                    if (_shareCodeWebView != null && !_shareCodeWebView.IsDisposed)
                        return _shareCodeWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation. None of the Clear methods resets this
                // field.
                _shareCodeWebView = PreloadWebView("ShareCodeWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readychecksharecode" : "WebViews/dist/swaysharecode", true);
                if (_shareCodeWebView == null)
                    return null;
                _shareCodeWebView.ScrollView.Bounces = true;
                _shareCodeWebView.ScrollView.ScrollEnabled = true;
                return _shareCodeWebView;
            }
        }

        IxvabexWKWebView _groupsListWebView;
        public IxvabexWKWebView GroupsListWebView
        {
            get
            {
                try
                {
                    if (_groupsListWebView != null && !_groupsListWebView.IsDisposed)
                        return _groupsListWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation; ClearGroupsListWebView drops it.
                _groupsListWebView = PreloadWebView("GroupsListWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckgroupslist" : "WebViews/dist/swaygroupslist", true);
                if (_groupsListWebView == null)
                    return null;
                _groupsListWebView.ScrollView.Bounces = true;
                _groupsListWebView.ScrollView.ScrollEnabled = true;
                return _groupsListWebView;
            }
        }
        IxvabexWKWebView _organizationsWebView;
        public IxvabexWKWebView OrganizationsWebView
        {
            get
            {
                try
                {
                    if (_organizationsWebView != null && !_organizationsWebView.IsDisposed)
                        return _organizationsWebView;
                }
                catch (Exception ex) { }

                // Path chosen by IsImpairment at creation; ClearOrganizationsWebView drops it.
                _organizationsWebView = PreloadWebView("OrganizationsWebView", AppEnvironment.IsImpairment ? "WebViews/dist/readycheckorganizations" : "WebViews/dist/swayorganizations", true);
                if (_organizationsWebView == null)
                    return null;
                _organizationsWebView.ScrollView.Bounces = true;
                _organizationsWebView.ScrollView.ScrollEnabled = true;
                return _organizationsWebView;
            }
        }
        IxvabexWKWebView _testInstructionsWebView;
        public IxvabexWKWebView TestInstructionsWebview
        {
            get
            {
                try
                {
                    if (_testInstructionsWebView != null && !_testInstructionsWebView.IsDisposed)
                        return _testInstructionsWebView;
                }
                catch (Exception ex) { }

                _testInstructionsWebView = PreloadWebView("TestInstructionsWebview", AppEnvironment.IsImpairment ? "WebViews/dist/testinstructions"
                                                                                      : "WebViews/dist/testinstructions", false);

                if (_testInstructionsWebView == null)
                    return null;

                // Scrolls without bouncing; alpha stays 0 from PreloadWebView.
                _testInstructionsWebView.ScrollView.Bounces = false;
                _testInstructionsWebView.ScrollView.ScrollEnabled = true;
                return _testInstructionsWebView;
            }
        }

        IxvabexWKWebView _measureInstructionsWebView;
        public IxvabexWKWebView MeasureInstructionsWebview
        {
            get
            {
                try
                {
                    if (_measureInstructionsWebView != null && !_measureInstructionsWebView.IsDisposed)
                        return _measureInstructionsWebView;
                }
                catch (Exception ex) { }

                _measureInstructionsWebView = PreloadWebView("MeasureInstructionsWebView", AppEnvironment.IsImpairment ? "WebViews/dist/measureinstructions" : "WebViews/dist/measureinstructions", false);

                if (_measureInstructionsWebView == null)
                    return null;

                // Scrolls without bouncing; alpha stays 0 from PreloadWebView.
                _measureInstructionsWebView.ScrollView.Bounces = false;
                _measureInstructionsWebView.ScrollView.ScrollEnabled = true;
                return _measureInstructionsWebView;
            }
        }

        IxvabexWKWebView _samlLoginWebView;
        /// <summary>
        /// Each call builds a new view for the given url instead of reusing the cache. A url
        /// starting with http is loaded directly; any other string is looked up as a bundled html
        /// resource.
        /// </summary>
        public IxvabexWKWebView GetSamlLoginWebview(string url)
        {
            try
            {
                if (_samlLoginWebView != null && !_samlLoginWebView.IsDisposed)
                {
                    // The previous live view is disposed before its replacement is created. If
                    // Dispose throws, the catch swallows it and the old reference stays in the
                    // field until the assignment below overwrites it.
                    _samlLoginWebView.Dispose();
                    _samlLoginWebView = null;
                }
            }
            catch (Exception ex) { }

            _samlLoginWebView = PreloadWebView("SamlLoginWebview", url, false);

            // With no key window the field ends up null, so the earlier view is no longer held
            // either way.
            if (_samlLoginWebView == null)
                return null;

            // Scrolls without bouncing; alpha stays 0.
            _samlLoginWebView.ScrollView.Bounces = false;
            _samlLoginWebView.ScrollView.ScrollEnabled = true;
            return _samlLoginWebView;
        }

        /// <summary>
        /// Not cached: each call creates, loads and inserts a separate view, and the holder keeps
        /// no reference to it. For example, pageName "terms" gives the view name
        /// "StaticPopup_terms" and the bundle path "WebViews/dist/terms" with extension html.
        /// </summary>
        public IxvabexWKWebView GetStaticPopupWebView(string pageName)
        {
            var webView = PreloadWebView("StaticPopup_" + pageName, "WebViews/dist/" + pageName, true);
            if (webView == null)
                return null;
            // Neither bounces nor scrolls, and alpha stays 0, so the caller decides when the popup
            // becomes visible.
            webView.ScrollView.Bounces = false;
            webView.ScrollView.ScrollEnabled = false;
            return webView;
        }


        IxvabexWKWebView _baselineProcedureWebView;
        public IxvabexWKWebView BaselineProcedureWebView
        {
            get
            {
                try
                {
                    if (_baselineProcedureWebView != null && !_baselineProcedureWebView.IsDisposed)
                        return _baselineProcedureWebView;
                }
                catch (Exception ex) { }

                // Fixed page whatever IsImpairment is; scrolling and bounce are enabled, and alpha
                // stays 0.
                _baselineProcedureWebView = PreloadWebView("BaselineProcedureWebView", AppEnvironment.IsImpairment ? "WebViews/dist/baselineprocedure" : "WebViews/dist/baselineprocedure", false);

                if (_baselineProcedureWebView == null)
                    return null;

                _baselineProcedureWebView.ScrollView.Bounces = true;
                _baselineProcedureWebView.ScrollView.ScrollEnabled = true;
                return _baselineProcedureWebView;
            }
        }

        /// <summary>
        /// Returns null, before anything is created, when the app has no key window. Otherwise it
        /// returns a hidden view that has already started loading url and is attached to the key
        /// window.
        /// </summary>
        IxvabexWKWebView PreloadWebView(string name, string url, bool isFullScreen)
        {
            // With data detectors off, page text is not turned into tappable phone numbers,
            // addresses and similar links. Incremental rendering is allowed, so content can be
            // drawn before the whole page has loaded.
            WKWebViewConfiguration wc = new WKWebViewConfiguration()
            {
                DataDetectorTypes = WKDataDetectorTypes.None,
                SuppressesIncrementalRendering = false
            };

            // Checked before the view exists, so a null return leaves no partly built view behind.
            // The null-conditional also covers a missing shared application.
            if (UIApplication.SharedApplication?.KeyWindow == null)
            {
                return null;
            }
            // The view has an empty frame and does not translate its autoresizing mask into
            // constraints, so it has no size until a caller gives it constraints or a frame. A
            // clear, non-opaque background with alpha 0 keeps it invisible while it loads.
            var webView = new IxvabexWKWebView(name, CGRect.Empty, wc)
            {
                BackgroundColor = UIColor.Clear,
                Opaque = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alpha = 0
            };
            // These are the defaults for every view; getters that want scrolling or bounce switch
            // them back on afterwards.
            webView.ScrollView.Bounces = false;
            webView.ScrollView.ScrollEnabled = false;

            // A url beginning with "http", which also covers "https", is used as an absolute URL.
            // Any other string is treated as a main-bundle resource name with extension html, so
            // "WebViews/dist/changepassword" asks for "WebViews/dist/changepassword.html".
            var nsUrl = url.StartsWith("http") ? new NSUrl(url) : NSBundle.MainBundle.GetUrlForResource(url, "html");
            // Loading starts here, before the view is attached and while its alpha is still 0.
            webView.LoadRequest(new NSUrlRequest(nsUrl));

            // Index 0 places the view behind every existing subview of the key window, so it sits
            // under the visible content until a screen takes it over.
            UIApplication.SharedApplication?.KeyWindow.InsertSubview(webView, 0);
            return webView;
        }


        /// <summary>
        /// Detaches the view and forgets it without disposing it; the next ProfileWebView read
        /// builds and loads a fresh one. When nothing is cached, this does nothing.
        /// </summary>
        public void ClearProfileWebView()
        {
            try
            {
                if (_profileWebView != null)
                {
                    _profileWebView.RemoveFromSuperview();
                    _profileWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Same detach-and-forget pattern for the test builder; exceptions from RemoveFromSuperview
        /// are swallowed.
        /// </summary>
        public void ClearTestBuilderWebView()
        {
            try
            {
                if (_testBuilderWebView != null)
                {
                    _testBuilderWebView.RemoveFromSuperview();
                    _testBuilderWebView = null;
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Detaches and forgets the code builder view; the next read reloads the page.
        /// </summary>
        public void ClearCodeBuilderWebView()
        {
            try
            {
                if (_codeBuilderWebView != null)
                {
                    _codeBuilderWebView.RemoveFromSuperview();
                    _codeBuilderWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the protocol builder view; the next read reloads the page.
        /// </summary>
        public void ClearProtocolBuilderWebView()
        {
            try
            {
                if (_protocolBuilderWebView != null)
                {
                    _protocolBuilderWebView.RemoveFromSuperview();
                    _protocolBuilderWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the event builder view; the next read reloads the page.
        /// </summary>
        public void ClearEventBuilderWebView()
        {
            try
            {
                if (_eventBuilderWebView != null)
                {
                    _eventBuilderWebView.RemoveFromSuperview();
                    _eventBuilderWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the event manager view; the next read reloads the page.
        /// </summary>
        public void ClearEventManagerWebView()
        {
            try
            {
                if (_eventManagerWebView != null)
                {
                    _eventManagerWebView.RemoveFromSuperview();
                    _eventManagerWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the baseline procedure view; the next read reloads the page.
        /// </summary>
        public void ClearBaselineProcedureWebView()
        {
            try
            {
                if (_baselineProcedureWebView != null)
                {
                    _baselineProcedureWebView.RemoveFromSuperview();
                    _baselineProcedureWebView = null;
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Detaches and forgets the profile test view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearProfileTestWebView()
        {
            try
            {
                if (_profileTestWebView != null)
                {
                    _profileTestWebView.RemoveFromSuperview();
                    _profileTestWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the organization surveys view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearOrganizationSurveysWebView()
        {
            try
            {
                if (_organizationSurveysWebView != null)
                {
                    _organizationSurveysWebView.RemoveFromSuperview();
                    _organizationSurveysWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Pairs with TestInstructionsWebview; only the field is cleared, the view is not disposed.
        /// </summary>
        public void ClearTestInstructionsWebView()
        {
            try
            {
                if (_testInstructionsWebView != null)
                {
                    _testInstructionsWebView.RemoveFromSuperview();
                    _testInstructionsWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Pairs with MeasureInstructionsWebview; only the field is cleared, the view is not
        /// disposed.
        /// </summary>
        public void ClearMeasureInstructionsWebView()
        {
            try
            {
                if (_measureInstructionsWebView != null)
                {
                    _measureInstructionsWebView.RemoveFromSuperview();
                    _measureInstructionsWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the dashboard view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearDashboardWebView()
        {
            try
            {
                if (_dashboardWebView != null)
                {
                    _dashboardWebView.RemoveFromSuperview();
                    _dashboardWebView = null;
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Pairs with ManageProfileWebView: it clears _manageProfileWebView.
        /// </summary>
        public void ClearNewManageProfileWebView()
        {
            try
            {
                if (_manageProfileWebView != null)
                {
                    _manageProfileWebView.RemoveFromSuperview();
                    _manageProfileWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Pairs with PreTestInstructionsWebview: it clears _preTestInstructionsWebView.
        /// </summary>
        public void ClearPreTestInstructionWebView()
        {
            try
            {
                if (_preTestInstructionsWebView != null)
                {
                    _preTestInstructionsWebView.RemoveFromSuperview();
                    _preTestInstructionsWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the hardware calibration view; the next read reloads the page.
        /// </summary>
        public void ClearHardwareCalibrationWebView()
        {
            try
            {
                if (_hardwareCalibrationWebView != null)
                {
                    _hardwareCalibrationWebView.RemoveFromSuperview();
                    _hardwareCalibrationWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the sessions view. The next read chooses its page from IsImpairment
        /// again.
        /// </summary>
        public void ClearSessionsWebView()
        {
            try
            {
                if (_sessionsWebView != null)
                {
                    _sessionsWebView.RemoveFromSuperview();
                    _sessionsWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the session detail view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearSessionDetailWebView()
        {
            try
            {
                if (_sessionDetailWebView != null)
                {
                    _sessionDetailWebView.RemoveFromSuperview();
                    _sessionDetailWebView = null;
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Detaches and forgets the profiles list view; the individual profiles list field is left
        /// untouched.
        /// </summary>
        public void ClearProfilesListWebView()
        {
            try
            {
                if (_profilesListWebView != null)
                {
                    _profilesListWebView.RemoveFromSuperview();
                    _profilesListWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the groups list view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearGroupsListWebView()
        {
            try
            {
                if (_groupsListWebView != null)
                {
                    _groupsListWebView.RemoveFromSuperview();
                    _groupsListWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the organizations view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearOrganizationsWebView()
        {
            try
            {
                if (_organizationsWebView != null)
                {
                    _organizationsWebView.RemoveFromSuperview();
                    _organizationsWebView = null;
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Detaches and forgets the multi-factor auth view. The next read chooses its page from
        /// IsImpairment again.
        /// </summary>
        public void ClearMultiFactorAuthWebView()
        {
            try
            {
                if (_multiFactorAuthWebView != null)
                {
                    _multiFactorAuthWebView.RemoveFromSuperview();
                    _multiFactorAuthWebView = null;
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Detaches and forgets the change password view; the next read reloads the same fixed
        /// page.
        /// </summary>
        public void ClearChangePasswordWebView()
        {
            try
            {
                if (_changePasswordWebView != null)
                {
                    _changePasswordWebView.RemoveFromSuperview();
                    _changePasswordWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Detaches and forgets the test settings view. The next access starts a fresh load.
        /// </summary>
        public void ClearTestSettingsWebView()
        {
            // The view is only removed from its superview and is not disposed.
            try
            {
                if (_testSettingsWebView != null)
                {
                    _testSettingsWebView.RemoveFromSuperview();
                    _testSettingsWebView = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Reloads fifteen views in a fixed order. Reading each property first creates and starts
        /// loading any view that is not cached, so this also preloads those screens, and a view
        /// created this way is loaded and then reloaded at once. A getter that returns null is
        /// skipped by the null-conditional operator. Views not listed here, such as the session
        /// management, sharing and instruction screens, are left as they are.
        /// </summary>
        public void ReloadAllWebviews()
        {
            // All fifteen calls share one try block, so an exception from any one of them silently
            // stops the calls after it.
            try
            {
                ProfileWebView?.Reload();
                ProfileTestWebView?.Reload();
                DashboardWebView?.Reload();
                SessionsWebView?.Reload();
                SessionDetailWebView?.Reload();
                OrganizationsWebView?.Reload();
                OrganizationSurveysWebView?.Reload();
                GroupsListWebView?.Reload();
                ProfilesListWebView?.Reload();
                IndividualProfilesListWebView?.Reload();
                ManageProfileWebView?.Reload();
                TestBuilderWebView?.Reload();
                CodeBuilderWebView?.Reload();
                ProtocolBuilderWebView?.Reload();
                EventBuilderWebView?.Reload();
            }
            catch (Exception ex) { }
        }
    }
}
