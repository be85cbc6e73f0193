/*
 * Checks sign-in: correct credentials go through the terms and a sync to the main tabs, while a
 * wrong password leaves the login screen current and stores no account.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.ViewModels;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    public class SignInTests
    {
        [Fact]
        public async Task SignInAgreeAndSyncReachesTheMainTabsWithTheServerData()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();

            var account = session.App.GetCurrentAccount();
            Assert.Equal("coach@example.com", account.Email);
            Assert.True(account.HasAgreedToTerms);
            // A non-empty sync validation id, and profile counts that match the server's store,
            // show that the first sync completed.
            Assert.False(string.IsNullOrEmpty(account.SyncValidationId));
            var realm = session.App.GetRealmInstance();
            Assert.Equal((await session.ServerStore("profiles")).Count, realm.All<Mobile.Core.Entities.Profile>().Count());
            Assert.Contains(session.Presenter.Tabs, t => t.GetType().Name == "DashboardViewModel");
        }

        [Fact]
        public async Task AWrongPasswordStaysOnSignIn()
        {
            using var session = await AppSession.StartAsync();
            var login = await session.WaitFor<LoginViewModel>();
            AppSession.Set(login, "Email", "coach@example.com");
            AppSession.Set(login, "Password", "wrong");
            await AppSession.Run(login.AuthenticateCommand);

            Assert.IsType<LoginViewModel>(session.Presenter.Current);
            Assert.Null(session.App.GetCurrentAccount());
        }
    }
}
