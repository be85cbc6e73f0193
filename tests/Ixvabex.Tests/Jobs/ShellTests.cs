/*
 * Checks the signed-in shell: the four tabs and the unsynced-test badge, deep links that open a
 * code's new-profile screen or a profile, the help and about pages from the More tab, and saving
 * test settings to the account. OpenMore selects the More tab in the presenter before its commands
 * are run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    public class ShellTests
    {
        [Fact]
        public async Task TheTabsShowAndATestNotYetUploadedRaisesTheBadge()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            // The tab host is cast so the badge properties can be read.
            var tabs = (MainTabViewModel)session.Presenter.TabHost;
            Assert.Equal(new[] { "DashboardViewModel", "GroupsViewModel", "SessionsViewModel", "MoreViewModel" },
                session.Presenter.Tabs.Select(t => t.GetType().Name));
            Assert.False(tabs.HasUnsyncedItems);

            // The blocker holds off sync while the test is saved, so the test stays unsent and
            // counts toward the badge; disposing it at the end of the block lets sync run again.
            using (session.App.CreateSyncBlocker())
            {
                session.App.SaveTest(new ProfileTest { ProfileId = 1, CompletedOn = DateTimeOffset.UtcNow });
                await AppSession.Until(() => tabs.HasUnsyncedItems, 5000, "the badge");
                // One saved, unsent test gives a badge reading "1".
                Assert.Equal("1", tabs.UnsyncedTestDisplay);
            }
        }

        [Fact]
        public async Task ATakeBaselineLinkOpensTheNewProfileScreenOfTheCode()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            session.App.DeepLinkUrl = "https://app.example/gotoapp/takebaseline?baselineCode=TEAM1";
            // True means the link was handled, and it is consumed: DeepLinkUrl is null afterward.
            Assert.True(await session.App.HandleDeepLinkRedirect());

            await session.WaitFor<AbstractNewManageProfileViewModel>();
            // The code comes from the link's baselineCode query parameter.
            Assert.Equal("TEAM1", session.App.CurrentBaselineSession.Code);
            Assert.Null(session.App.DeepLinkUrl);
        }

        [Fact]
        public async Task AGoToProfileLinkOpensTheProfile()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            session.App.DeepLinkUrl = "https://app.example/gotoapp/gotoprofile?profileId=2";
            Assert.True(await session.App.HandleDeepLinkRedirect());
            // The new dashboard opens the profile on the next sync message.
            await session.App.PerformSyncAsync();

            var profile = await session.WaitFor<AbstractProfileViewModel>();
            // "Jordan" is profile 2's first name in the seed, as SyncTests also checks, so its
            // appearance shows profile 2 is on screen; Json may still be null at first, hence the
            // null-conditional.
            await AppSession.Until(() => profile.Json?.Contains("Jordan") == true, 5000, "profile 2 on the screen");
        }

        [Fact]
        public async Task HelpAndAboutOpenTheContentSiteFromTheSettings()
        {
            using var session = await AppSession.StartAsync();
            // As the platform does when the app becomes active: the settings download starts.
            session.App.Resume();
            await session.SignInAsync();
            var more = OpenMore(session);
            await AppSession.Run(more.ShowHelpCommand);
            // Help must match the local content URL exactly, while for about only the prefix up to
            // v= is checked.
            Assert.Equal("http://127.0.0.1:5080/content/help", (await session.WaitFor<HelpViewModel>()).Url);
            await AppSession.Run(more.ShowAboutCommand);
            Assert.StartsWith("http://127.0.0.1:5080/content/about?v=", (await session.WaitFor<AboutViewModel>()).Url);
        }

        [Fact]
        public async Task TestSettingsAreSavedOnTheAccount()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            await AppSession.Run(OpenMore(session).ShowTestSettingsCommand);
            var settings = await session.WaitFor<TestSettingsViewModel>();
            // 180 is the seed account's value before the save.
            Assert.Equal(180, settings.TestSettingsModel.VomsMetronomeBpm);
            await settings.SaveSettings(new TestSettingsModel { VomsMetronomeBpm = 120 });

            Assert.True(settings.IsChangeSuccessful);
            Assert.Equal(120, session.App.GetCurrentAccount().TestSettingsModel.VomsMetronomeBpm);
            // Saving closes the settings screen and returns to More.
            Assert.IsType<MoreViewModel>(session.Presenter.Current);
        }

        private static MoreViewModel OpenMore(AppSession session)
        {
            var more = session.Presenter.Tabs.OfType<MoreViewModel>().Single();
            // SelectTab takes an index, so the tab's position in the list is looked up first.
            session.Presenter.SelectTab(session.Presenter.Tabs.IndexOf(more));
            return more;
        }
    }
}
