/*
 * Exercises creating, ending and deleting profile events from the profile and event manager
 * screens. The local Realm copy is checked first, and the server store only after an explicit
 * PerformSyncAsync. Each test answers its action and confirmation prompts through the session's
 * dialog answers and opens a profile from the dashboard tab through OpenProfileAsync. After each
 * change the local event must be flagged NeedsSync, and after the sync the server must hold the
 * change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>Jobs 33-34: create an event; end, edit or delete one. Changes stay local until a sync uploads them.</summary>
    public class EventTests
    {
        /// <summary>
        /// The dashboard tab is used as the entry point, and the method returns once the profile
        /// screen is on top.
        /// </summary>
        private static async Task<ProfileViewModel> OpenProfileAsync(AppSession session, int profileId)
        {
            await ((DashboardViewModel)session.Presenter.Tabs[0]).ShowProfile(profileId);
            return await session.WaitFor<ProfileViewModel>();
        }

        /// <summary>
        /// Single fails unless exactly one local event matches, so a duplicate left behind by a
        /// sync would also fail the test.
        /// </summary>
        private static ProfileEvent LocalEvent(AppSession session, Func<ProfileEvent, bool> match) =>
            session.App.GetRealmInstance().All<ProfileEvent>().ToList().Single(match);

        [Fact]
        public async Task CreateEventStoresItForSyncAndTheSyncUploadsIt()
        {
            // Profile actions for the coach: 1 Edit Profile, 2 Share Profile, 3 Download Report, 4 Create Event.
            using var session = await AppSession.StartAsync("4\n");
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 1);
            await AppSession.Run(profile.ShowActionsCommand);
            var builder = await session.WaitFor<EventBuilderViewModel>();
            await AppSession.Until(() => builder.Json != null, 15000, "the event JSON");

            // The page sends the filled-in event back ("saveEvent").
            var edited = JsonConvert.DeserializeObject<ProfileEvent>(builder.Json);
            // Only the name and the event type are filled in. The rest of the JSON is sent back as
            // the builder produced it.
            edited.Name = "Fall in training";
            edited.EventTypeId = 1;
            await builder.UpdateEvent(edited);

            var local = LocalEvent(session, e => e.Name == "Fall in training");
            Assert.Equal(1, local.ProfileId);
            // Id 0 marks an event the server has not yet assigned an id to. After the sync it must
            // equal the server's id.
            Assert.Equal(0, local.Id);
            Assert.True(local.NeedsSync);

            // The sync is started directly rather than waited for, so the upload happens at a
            // known point in the test.
            await session.App.PerformSyncAsync();

            var stored = (await session.ServerStore("profile_events")).Single(e => (string)e["name"] == "Fall in training");
            Assert.Equal(1, (int)stored["profile_id"]);
            local = LocalEvent(session, e => e.Name == "Fall in training");
            Assert.Equal((int)stored["id"], local.Id);
            Assert.False(local.NeedsSync);
        }

        [Fact]
        public async Task EndEventOnAProfileEndsItLocallyAndTheSyncUploadsIt()
        {
            // "y" answers the confirmation that EndEvent asks for.
            using var session = await AppSession.StartAsync("y\n");
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 2);

            await profile.EndEvent();

            var local = LocalEvent(session, e => e.Id == 1);
            Assert.NotNull(local.EndedOn);
            Assert.True(local.NeedsSync);
            // Once ended, the event is no longer profile 2's current event.
            Assert.Null(session.App.GetCurrentEvent(2));

            await session.App.PerformSyncAsync();

            var stored = (await session.ServerStore("profile_events")).Single(e => (int)e["id"] == 1);
            // The cast to a nullable DateTime turns a missing or null ended_on into null, so the
            // NotNull check fails in that case.
            Assert.NotNull((DateTime?)stored["ended_on"]);
            Assert.False(LocalEvent(session, e => e.Id == 1).NeedsSync);
        }

        [Fact]
        public async Task DeleteEventInTheManagerMarksItDeletedAndTheSyncRemovesItFromTheServer()
        {
            // Event actions: 1 = Delete Event, then confirm.
            using var session = await AppSession.StartAsync("1\ny\n");
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 2);
            await profile.GoToEvent(1);
            var manager = await session.WaitFor<EventManagerViewModel>();

            // The action dialog consumes both answers, the Delete Event choice and then the
            // confirmation.
            await AppSession.Run(manager.ShowActionsCommand);

            // After the deletion the manager closes, and the profile screen comes back on top.
            await session.WaitFor<ProfileViewModel>();
            var local = LocalEvent(session, e => e.Id == 1);
            Assert.NotNull(local.DeletedOn);
            Assert.True(local.NeedsSync);

            await session.App.PerformSyncAsync();

            var stored = (await session.ServerStore("profile_events")).Single(e => (int)e["id"] == 1);
            // The server keeps the event's record and marks it with a true _deleted flag. The
            // nullable cast makes a missing flag fail as null instead of throwing.
            Assert.True((bool?)stored["_deleted"]);
        }
    }
}
