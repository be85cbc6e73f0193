/*
 * Drives the app end to end through its sign-in, password, MFA, logout, passcode-lock,
 * organization-switch and SSO flows, then checks both the screen the presenter shows and the
 * records in the test server's store. Each test starts its own AppSession, which is disposed at
 * the end, optionally reshaping the seed data first through editSeed. Screens are reached by
 * waiting for a view model type, and commands are run through AppSession.Run so that each step
 * finishes before the next. LogInAs holds the shared route from the login screen past terms and
 * PIN setup to whichever screen a test needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    public class AuthTests
    {
        [Fact]
        public async Task ForgotPasswordSendsTheResetRequestForTheAddress()
        {
            using var session = await AppSession.StartAsync();
            var login = await session.WaitFor<LoginViewModel>();
            await AppSession.Run(login.ForgotPasswordCommand);
            var reset = await session.WaitFor<ResetPasswordViewModel>();
            // The address is padded with spaces so the assertion below shows that the request
            // reaches the server trimmed.
            reset.Email = " coach@example.com ";
            await AppSession.Run(reset.SubmitResetPasswordCommand);

            // Single fails unless exactly one reset request was stored, so a duplicate submit
            // would also fail the test.
            Assert.Equal("coach@example.com", (string)(await session.ServerStore("password_requests")).Single()["email"]);
            await session.WaitFor<LoginViewModel>();
        }

        [Fact]
        public async Task ForgotPasswordWithNoAddressSendsNothing()
        {
            using var session = await AppSession.StartAsync();
            await AppSession.Run((await session.WaitFor<LoginViewModel>()).ForgotPasswordCommand);
            var reset = await session.WaitFor<ResetPasswordViewModel>();
            // A whitespace-only address must not produce a request, and the reset screen must stay
            // current instead of returning to login.
            reset.Email = " ";
            await AppSession.Run(reset.SubmitResetPasswordCommand);

            Assert.Empty(await session.ServerStore("password_requests"));
            Assert.Same(reset, session.Presenter.Current);
        }

        [Fact]
        public async Task MfaCodeFromTheServerSignsIn()
        {
            using var session = await AppSession.StartAsync();
            var mfa = await LogInAs<MultiFactorAuthViewModel>(session, "mfa@example.com");
            Assert.True(session.App.GetCurrentAccount().MfaIsRequired);
            await mfa.RequestMfaCode(false);
            Assert.True(mfa.SuccessfulMfaSend);
            // The expected code is read from the server's account record rather than hard-coded,
            // so the test follows whatever code the server generated for this request.
            var code = (string)(await session.ServerStore("accounts")).Single(a => (string)a["email"] == "mfa@example.com")["mfa_code"];
            await mfa.SubmitMfaCode(code);

            Assert.True(mfa.SuccessfulMfaSubmit);
            await session.WaitFor<TermsViewModel>();
            Assert.False(session.App.GetCurrentAccount().MfaIsRequired);
            Assert.False(string.IsNullOrEmpty(session.App.GetCurrentAccount().Token));
        }

        [Fact]
        public async Task AWrongMfaCodeIsRefused()
        {
            using var session = await AppSession.StartAsync();
            var mfa = await LogInAs<MultiFactorAuthViewModel>(session, "mfa@example.com");
            await mfa.RequestMfaCode(true);
            var code = (string)(await session.ServerStore("accounts")).Single(a => (string)a["email"] == "mfa@example.com")["mfa_code"];
            // Picks a code that cannot match: if the real code is 000000 it submits 111111,
            // otherwise 000000.
            await mfa.SubmitMfaCode(code == "000000" ? "111111" : "000000");

            Assert.False(mfa.SuccessfulMfaSubmit);
            Assert.Same(mfa, session.Presenter.Current);
            Assert.True(session.App.GetCurrentAccount().MfaIsRequired);
        }

        [Fact]
        public async Task AForcedPasswordChangeStoresTheNewPasswordAndSignsInWithIt()
        {
            using var session = await AppSession.StartAsync(editSeed: s => s["accounts"][0]["password_change_required"] = true);
            var change = await LogInAs<ChangePasswordViewModel>(session, "coach@example.com");
            await change.SubmitPasswordChange("Passw0rd!", "N3wPassw0rd!", "N3wPassw0rd!");

            Assert.True(change.IsChangeSuccessful);
            await session.WaitFor<TermsViewModel>();
            Assert.Equal("N3wPassw0rd!", (string)(await session.ServerStore("accounts"))[0]["password"]);
            // A fresh authentication with the new password proves the server accepted the change,
            // not just the local view model.
            var again = await session.App.AuthenticateOnlyAsync("coach@example.com", "N3wPassw0rd!");
            Assert.True(again.IsSuccess && again.Value.OperationSuccessful);
        }

        [Fact]
        public async Task APasswordChangeWithAWrongOldPasswordIsRefusedByTheServer()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var more = session.Presenter.Tabs.OfType<MoreViewModel>().Single();
            await AppSession.Run(more.ShowChangePasswordCommand);
            var change = await session.WaitFor<ChangePasswordViewModel>();
            await change.SubmitPasswordChange("wrong", "N3wPassw0rd!", "N3wPassw0rd!");

            Assert.False(change.IsChangeSuccessful);
            Assert.Same(change, session.Presenter.Current);
            // The stored password must still be the original one, so a refused change leaves the
            // server untouched.
            Assert.Equal("Passw0rd!", (string)(await session.ServerStore("accounts"))[0]["password"]);
        }

        [Fact]
        public async Task LogOutSignsTheDeviceOutClearsTheStoreAndShowsLogin()
        {
            using var session = await AppSession.StartAsync("y\n");
            await session.SignInAsync();
            var deviceId = session.App.GetCurrentAccount().DeviceId;
            var more = session.Presenter.Tabs.OfType<MoreViewModel>().Single();
            await AppSession.Run(more.LogOutCommand);

            await session.WaitFor<LoginViewModel>();
            Assert.Null(session.App.GetCurrentAccount());
            // The local Realm must hold no Profile records after logout.
            Assert.Empty(session.App.GetRealmInstance().All<Mobile.Core.Entities.Profile>());
            var device = (await session.ServerStore("devices")).Single(d => (string)d["device_id"] == deviceId);
            // The device record is kept on the server, but its token must be a JSON null, which
            // marks the device as signed out.
            Assert.Equal(JTokenType.Null, device["token"].Type);
        }

        [Fact]
        public async Task AfterAPauseOnlyTheRightPinUnlocks()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            session.App.Pause();
            // The lock comes once the pause outlasts the passcode timer (5 s).
            await Task.Delay(5500);
            session.App.Resume();

            var passcode = await session.WaitFor<PasscodeViewModel>();
            // Six presses of key two are a wrong PIN here; the app must stay locked and in the
            // background, with the passcode screen still current.
            for (var i = 0; i < 6; i++) await AppSession.Run(passcode.KeyTwoCommand);
            Assert.True(session.App.IsLocked);
            Assert.False(session.App.IsAppInForeground);
            Assert.Same(passcode, session.Presenter.Current);

            // Six presses of key one are the PIN that unlocks, matching the key LogInAs uses when
            // it sets up a PIN.
            for (var i = 0; i < 6; i++) await AppSession.Run(passcode.KeyOneCommand);
            await AppSession.Until(() => session.App.IsAppInForeground, 5000, "the resume");
            Assert.False(session.App.IsLocked);
            Assert.IsNotType<PasscodeViewModel>(session.Presenter.Current);
        }

        [Fact]
        public async Task ChoosingTheSecondOrganizationSwitchesToIt()
        {
            // Adds a second organization and links account 1 to it, so the organization list has a
            // choice to make.
            using var session = await AppSession.StartAsync(editSeed: s =>
            {
                ((JArray)s["organizations"]).Add(new JObject { ["id"] = 2, ["name"] = "Hillside Club", ["is_active"] = true, ["is_sports_focused"] = true });
                ((JArray)s["account_organizations"]).Add(new JObject { ["id"] = 3, ["account_id"] = 1, ["organization_id"] = 2, ["account_type_id"] = 7 });
            });
            var organizations = await LogInAs<OrganizationsViewModel>(session, "coach@example.com");
            Assert.Contains("Hillside Club", organizations.Json);
            var changed = new List<OrganizationChangedMessage>();
            // A strong reference keeps the list's Add delegate alive for the whole test; disposing
            // the token at the end removes the subscription.
            using var token = Mvx.IoCProvider.Resolve<MvxMessengerHub>().Subscribe<OrganizationChangedMessage>(changed.Add, MvxReference.Strong);
            // Group counts are only meaningful after the first sync, so the test waits for it and
            // then calls ViewAppeared to rebuild Json.
            await AppSession.Until(() => session.App.IsFirstSyncComplete, 15000, "the first sync");
            organizations.ViewAppeared();
            var riverside = JObject.Parse(organizations.Json)["organizations"].First(o => (string)o["organizationName"] == "Riverside Athletics");
            Assert.Equal(2, (int)riverside["groupCount"]);
            // Runs ShowGroupsCommand with organization id 2, the id seeded above.
            await AppSession.Run(organizations.ShowGroupsCommand, 2);

            Assert.Equal(2, session.App.CurrentOrgId);
            Assert.Equal(2, session.App.GetCurrentAccount().CurrentOrgId);
            // Exactly one OrganizationChangedMessage must be published for one switch.
            Assert.Single(changed);
            await AppSession.Until(() => session.Presenter.TabHost != null, 15000, "the main tabs");
        }

        [Fact]
        public async Task AnSsoOnlyEmailGoesToTheSamlScreen()
        {
            // The added account cannot use a username and password, so entering its email alone
            // must divert login to SAML.
            using var session = await AppSession.StartAsync(editSeed: s => ((JArray)s["accounts"]).Add(new JObject
            {
                ["id"] = 3, ["email"] = "sso@example.com", ["authentication_source_type_id"] = 3, ["allow_ixvabex_username_password"] = false
            }));
            var login = await session.WaitFor<LoginViewModel>();
            AppSession.Set(login, "Email", "sso@example.com");
            await AppSession.Run(login.LoginPressedCommand);

            var saml = await session.WaitFor<SamlLoginViewModel>();
            Assert.Equal("sso@example.com", saml.Email);
            // The password field must stay hidden for this address.
            Assert.False(login.IsPasswordShowing);
        }

        /// <summary>Signs in on the login screen (and through terms and the PIN when they come) up to a <typeparamref name="T"/>.</summary>
        private static async Task<T> LogInAs<T>(AppSession session, string email) where T : class
        {
            var login = await session.WaitFor<LoginViewModel>();
            AppSession.Set(login, "Email", email);
            AppSession.Set(login, "Password", "Passw0rd!");
            await AppSession.Run(login.AuthenticateCommand);
            // Waits up to 15 seconds for either the target screen or the terms screen, because
            // terms may come first.
            await AppSession.Until(() => session.Presenter.Current is T || session.Presenter.Current is TermsViewModel, 15000, "sign-in");
            // When the target is the terms screen itself, the method returns it instead of
            // agreeing.
            if (session.Presenter.Current is TermsViewModel terms && typeof(T) != typeof(TermsViewModel))
            {
                await AppSession.Run(terms.AgreeCommand);
                // After terms, the PIN announcement may come before the target screen.
                await AppSession.Until(() => session.Presenter.Current is T || session.Presenter.Current is PasscodeAnnouncementViewModel, 15000, "after terms");
                if (session.Presenter.Current is PasscodeAnnouncementViewModel announcement)
                {
                    await AppSession.Run(announcement.SetupCommand);
                    var passcode = await session.WaitFor<PasscodeViewModel>();
                    // Twelve presses of key one are twice the six used to unlock later, which sets
                    // up and confirms a PIN of all ones.
                    for (var i = 0; i < 12; i++) await AppSession.Run(passcode.KeyOneCommand);
                }
            }
            // Waits for the target screen, which may arrive after the PIN setup.
            return await session.WaitFor<T>();
        }
    }
}
