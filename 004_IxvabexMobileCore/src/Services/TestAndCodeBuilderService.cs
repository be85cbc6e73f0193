/*
 * Builds the state for a test-and-code builder session and packages it with the current
 * organization's measures, protocols and groups. The constructor resolves its services from the
 * MvvmCross IoC container and calls InitializeCurrentTestBuilder, so CurrentTestAndCodeBuilder is
 * set before BuildTestBuilderJsonModel reads it and may fill in its CurrentEvent. Realm results
 * are passed through the CloneToNonRealmObject helpers before going into the models. A Symptoms
 * entry with RegulationMeasureId 9999 is added to the measure list and, at the front, to the items
 * of every protocol whose SymptomsEnabled is true.
 */
using MvvmCross;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using System.Linq;
using Profile = Ixvabex.Mobile.Core.Entities.Profile;

namespace Ixvabex.Mobile.Core.Services
{
    public class TestAndCodeBuilderService
    {
        #region Protected Properties

        protected AppService App { get; set; }
        protected IDeviceManager DeviceManager { get; }
        protected DataService Data { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Replaced on each InitializeCurrentTestBuilder call; BuildTestBuilderJsonModel embeds it
        /// and may set its CurrentEvent.
        /// </summary>
        public TestAndCodeBuilderModel CurrentTestAndCodeBuilder { get; set; }

        #endregion

        #region Constructors

        public TestAndCodeBuilderService()
        {
            App = Mvx.IoCProvider.Resolve<AppService>();
            DeviceManager = Mvx.IoCProvider.Resolve<IDeviceManager>();
            Data = Mvx.IoCProvider.Resolve<DataService>();
            // Runs with no profile id, so the first model has no profile and falls back to a
            // protocol of the current organization.
            InitializeCurrentTestBuilder();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Treats both null and -1 as no profile, which skips the profile, protocol and event
        /// lookups.
        /// </summary>
        public TestAndCodeBuilderModel InitializeCurrentTestBuilder(int? profileId = null)
        {
            var realmInstance = App.GetRealmInstance();
            Profile profile = null;
            OrganizationProtocol protocol = null;
            ProfileEvent currentEvent = null;
            if (profileId != null && profileId != -1)
            {
                profile = realmInstance.All<Profile>().FirstOrDefault(x => x.Id == profileId);
                if (profile != null)
                    protocol = realmInstance.All<OrganizationProtocol>().FirstOrDefault(x => x.OrganizationProtocolId == profile.ProtocolId);
                // Runs even when no profile with this id exists, so an event can be set without a
                // profile.
                currentEvent = App.GetCurrentEvent(profileId.Value, realmInstance);
                if (profile != null)
                    profile = profile.CloneToNonRealmObject();
            }
            // Reached when there is no profile, or no protocol matches its ProtocolId; the
            // fallback can still be null if the organization has none, which the null-conditional
            // check below allows for.
            if (protocol == null)
            {
                protocol = realmInstance.All<OrganizationProtocol>().FirstOrDefault(x => x.OrganizationId == App.CurrentOrgId);
            }
            if (currentEvent != null)
            {
                currentEvent = MappingExtensions.CloneToNonRealmObject(currentEvent);
            }

            var ProtocolNonRealm = MappingExtensions.CloneToNonRealmObject(protocol);
            // Inserting at index 0 with RegulationMeasureOrder -1 puts the Symptoms item ahead of
            // the protocol's own items.
            if (ProtocolNonRealm?.SymptomsEnabled == true)
                ProtocolNonRealm.Items.Insert(0, new OrganizationProtocolItem { RegulationMeasureId = 9999, RegulationMeasureOrder = -1 });


            CurrentTestAndCodeBuilder = new TestAndCodeBuilderModel()
            {
                CurrentEvent = currentEvent,
                Name = null,
                Profile = profile,
                Protocol = ProtocolNonRealm,
                IsFullAssessment = false,
                IsNonBaseline = false
            };
            return CurrentTestAndCodeBuilder;
        }

        public TestAndCodeBuilderJsonModel BuildTestBuilderJsonModel()
        {
            var realmInstance = App.GetRealmInstance();

            var availableMeasures = MappingExtensions.CloneToNonRealmObjectList(realmInstance.All<RegulationMeasure>().ToList());

            // This Symptoms entry is what the 9999 items added to protocols refer to.
            availableMeasures.Add(new RegulationMeasure()
            {
                RegulationMeasureId = 9999,

                Name = "Symptoms",
                Description = "Symptoms Survey",
                OrganizationId = App.CurrentOrgId.GetValueOrDefault()
            });

            // Keeps one measure per RegulationMeasureId, the first in list order, so a stored
            // measure with id 9999 wins over the added one; sorting by id puts the Symptoms entry
            // last, e.g. ids 3, 9999, 3 become 3, 9999.
            var distinctAvailableMeasures = availableMeasures.
                                                Where(x => x.OrganizationId == App.CurrentOrgId && x.Id != 73 && x.IsDeleted != true).
                                                GroupBy(x => x.RegulationMeasureId).
                                                Select(y => y.First()).
                                                OrderBy(x => x.RegulationMeasureId).ToList();

            var realmAvailableProtocols
                 = MappingExtensions.CloneToNonRealmObjectList(realmInstance.All<OrganizationProtocol>().ToList());

            // The Custom entry with id 0 is offered alongside the organization's stored protocols.
            realmAvailableProtocols.Add(new OrganizationProtocol()
            {
                OrganizationProtocolId = 0,
                Name = "Custom",
                Description = "A custom protocol",
                LegacyProtocolId = 0,
                OrganizationId = App.CurrentOrgId.GetValueOrDefault()
            });

            // Duplicate OrganizationProtocolId values keep the first copy; the list is sorted by
            // Name rather than id.
            var distinctAvailableProtocols = realmAvailableProtocols.Where(x => x.OrganizationId == App.CurrentOrgId && x.IsDeleted != true).
                GroupBy(x => x.OrganizationProtocolId).Select(y => y.First()).OrderBy(x => x.Name).ToList();
            foreach (var protcol in distinctAvailableProtocols)
            {
                if (protcol.SymptomsEnabled)
                {
                    protcol.Items.Insert(0, new OrganizationProtocolItem { RegulationMeasureId = 9999, RegulationMeasureOrder = -1 });
                }
            }

            var groups = realmInstance.All<Group>().ToList();

            // Groups are filtered and deduplicated the same way, by Id, then cloned when placed in
            // the result.
            var distinctAvailableGroups = groups.Where(x => x.OrganizationId == App.CurrentOrgId).GroupBy(x => x.Id).
               Select(y => y.First()).OrderBy(x => x.Name).ToList();

            // Fills in the event only when it is missing and a profile is set, leaving an event
            // found during initialization untouched.
            if (CurrentTestAndCodeBuilder.CurrentEvent == null && CurrentTestAndCodeBuilder.Profile != null)
            {
                ProfileEvent evt = App.GetCurrentEvent(CurrentTestAndCodeBuilder.Profile.Id, realmInstance);
                if (evt != null)
                    evt = MappingExtensions.CloneToNonRealmObject(evt);
                CurrentTestAndCodeBuilder.CurrentEvent = evt;
            }

            var p = new TestAndCodeBuilderJsonModel()
            {
                TestAndCodeBuilder = CurrentTestAndCodeBuilder,
                AvailableMeasures = distinctAvailableMeasures,
                AvailableProtocols = distinctAvailableProtocols,
                AvailableGroups = MappingExtensions.CloneToNonRealmObjectList(distinctAvailableGroups)
            };

            return p;
        }

        #endregion

    }
}
