/*
 * Turns Realm data into JSON strings for the session-management view. ViewAppearing reads groups
 * and profiles for the current organization, copies them into a ManageSessionModel and serializes
 * it into Json. ViewAppeared then serializes Session into SessionJson. LoadManageSession finds
 * each profile's latest completed test in the baseline session and serializes that list into
 * SessionDetailJson. Both private methods catch and discard any exception, so their target strings
 * keep their previous values.
 */
using System;
using System.Collections.Generic;

using Acr.UserDialogs;

using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Linq;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Realms;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class ManageSessionViewModel : AbstractManageSessionViewModel
    {
        public string Title => "Manage Session";

        public ManageSessionViewModel():base(){ }
        
        public async override Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; the Realm reads here run synchronously
        /// on the instance from App.GetRealmInstance.
        /// </summary>
        public async override void ViewAppearing()
        {
            base.ViewAppearing();

            ManageSessionModel model = new ManageSessionModel();

            var realm = App.GetRealmInstance();

            var organizationId = App.CurrentOrgId;

            List<Group> groups;
            // Without an organization, every group is loaded and ordered by Position and then
            // Name, but the check below returns before they are used.
            if (organizationId != null)
            {
                groups = realm.All<Group>().Where(x => x.OrganizationId == organizationId).OrderBy(i => i.Position).ThenBy(i => i.Name).ToList();
            }
            else
            {
                groups = realm.All<Group>().OrderBy(i => i.Position).ThenBy(i => i.Name).ToList();
            }

            var orgId = organizationId ?? App.CurrentOrgId;

            // With no organization the method stops here, and Json keeps whatever value it already
            // had.
            if (orgId == null)
            {
                return;
            }

            model.Groups = new List<NonRealmGroupModel>();
            model.Profiles = new List<ProfileListModel>();
            // Protocols is left empty but non-null, so it serializes as an empty array.
            model.Protocols = new List<OrganizationProtocol>();

            var profiles = realm.All<Profile>().Where(x => x.OrganizationId == orgId);

            // Fields are copied into plain models, and ProfileCount is the size of each group's
            // Profiles collection at this moment.
            model.Groups.AddRange(groups.Select(x => new NonRealmGroupModel { Id = x.Id, Name = x.Name, Position = x.Position, OrganizationId = x.OrganizationId, ProfileCount = x.Profiles.Count()}));
            model.Profiles.AddRange(profiles.Select(x => new ProfileListModel { Id = x.Id, Name = x.Name, BirthDate = x.BirthDate }).ToList());

            Json = JsonConvert.SerializeObject(model);
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            await UpdateSessionJson();
        }

        private async Task UpdateSessionJson()
        {
            try
            {
                SessionJson = JsonConvert.SerializeObject(Session);
            }
            catch (Exception e)
            {
            }
        }

        private async Task LoadManageSession()
        {
            try
            {
                var realm = await App.GetRealmInstanceAsync();

                // The BaselineSessionId filter runs in the Realm query. ToList then pulls the
                // matches into memory, where uncompleted tests are dropped and the rest are
                // grouped by profile. For a profile with two completed tests, only the one with
                // the later CompletedOn is kept.
                var recentTests = realm.All<ProfileTest>()
                    .Where(x => x.BaselineSessionId != null && x.BaselineSessionId == Session.SessionId)
                    .ToList()
                    .Where(x => x.CompletedOn != null)
                    .GroupBy(x => x.ProfileId)
                    .Select(profile => new
                    {
                        ProfileId = profile.Key,
                        LatestTest = profile.OrderByDescending(x => x.CompletedOn).FirstOrDefault()
                    })
                    .Select(x => new RecentTestModel {
                        ProfileId = x.ProfileId,
                        CompletedOn = (DateTimeOffset)x.LatestTest.CompletedOn,
                        ProfileFirstName = realm.All<Profile>().FirstOrDefault(i => i.Id == x.LatestTest.ProfileId).FirstName,
                        ProfileLastName = realm.All<Profile>().FirstOrDefault(i => i.Id == x.LatestTest.ProfileId).LastName
                    })
                    .ToList();

                SessionDetailJson = JsonConvert.SerializeObject(recentTests);

            }
            catch (Exception e)
            {
            }
        }
    }
}
