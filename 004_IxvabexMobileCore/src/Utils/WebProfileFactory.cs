/*
 * Builds a WebProfileBuilder for one profile. It takes its services from the MvvmCross IoC
 * container, reads the profile's records from Realm and AppService, and maps each one to a
 * Common.Libraries entity model with AutoMapper. Organization-wide data lives in an OrgDataHolder:
 * a holder that already has an Organization is reused as it is, and otherwise it is filled from
 * the current organization. This lets one holder serve builds for many profiles. The method
 * returns null when there is neither a current account nor a baseline session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using MvvmCross;
using Realms;

namespace Ixvabex.Mobile.Core.Utils
{
    public static class WebProfileFactory
    {
        /// <summary>
        /// True when any result of any test has the given measure id. A null list gives false.
        /// </summary>
        public static bool HasTestWithMeasureId(this IEnumerable<ProfileTest> listOfTests, int regulationMeasureId)
        {
            if (listOfTests == null) return false;
            return listOfTests.Any(i => i.Results.Any(x => x.RegulationMeasureId == regulationMeasureId));
        }

        public static WebProfileBuilder GetWebProfileBuilder(int profileId, OrgDataHolder holder = null)
        {
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();

            var appService = Mvx.IoCProvider.Resolve<AppService>();

            var settings = Mvx.IoCProvider.Resolve<SettingsService>();
            // When CurrentSettings is null, all three settings values become null and are passed
            // on to NormativeDataHelper and the builder as they are.
            var covidCorrectResponses = settings.CurrentSettings?.CovidCorrectResponses;
            var normativeStats = settings.CurrentSettings?.NormativeStats;
            var redYellowMeasureDifferences =
                mapper.Map<List<Common.Libraries.Helpers.RedYellowMeasureDifference>>(settings.CurrentSettings
                    ?.RedYellowMeasureDifferences);

            // Any exception thrown while checking the account or session is swallowed, and the
            // build then continues.
            try
            {
                // EN-1145 - When log out called, the current account is null
                // in this case do not update the WebProfile (or JIT for pushed notifications)
                if (appService.GetCurrentAccount() == null
                    && appService.CurrentBaselineSession == null)
                {
                    return null;
                }
            }
            catch (Exception) { }

            var realm = appService.GetRealmInstance();

            // We add this mechanism to cache the org's data during Jit operations (in particular, while updating wvp for all profiles)
            // On a normal everyday scenario, this works as it was originally.
            if (holder == null || holder.Organization == null)
            {
                if (holder == null) holder = new OrgDataHolder();
                // we should retrieve the organization for the current profile from the database
                var currentOrganization = appService.GetCurrentOrganization();
                holder.Organization = mapper.Map<Common.Libraries.EntityModels.Organization>(currentOrganization);

                List<RegulationMeasure> regulationMeasures;

                // Without a current org id, measures from every organization in the realm are
                // loaded. Otherwise they are limited to the current organization's.
                if (!appService.CurrentOrgId.HasValue)
                {
                    regulationMeasures = realm.All<RegulationMeasure>().ToList();
                }
                else
                {
                    regulationMeasures = realm.All<RegulationMeasure>()
                        .Where(x => x.OrganizationId == appService.CurrentOrgId.Value).ToList();
                }

                holder.AllMeasures =
                    mapper.Map<List<Common.Libraries.EntityModels.RegulationMeasure>>(regulationMeasures);

                var organizationProtocols = appService.GetNonRealmOrganizationProtocols();
                holder.AllProtocols =
                    mapper.Map<List<Common.Libraries.EntityModels.OrganizationProtocol>>(organizationProtocols);

                // All surveys in the realm are loaded, whatever CurrentOrgId is.
                var organizationSurveys = realm.All<OrganizationSurvey>().ToList();
                holder.AllSurveys =
                    mapper.Map<List<Common.Libraries.EntityModels.OrganizationSurvey>>(organizationSurveys);

            }

            var profiles = realm.All<Entities.Profile>().Where(i => i.Id == profileId);
            // FirstOrDefault yields null when no profile has this id, and that null goes straight
            // to the mapper.
            var profile = profiles.FirstOrDefault();

            var profileModel = mapper.Map<Common.Libraries.EntityModels.Profile>(profile);

            var profileTests = appService.ListProfileTests(profileId, realm);
            var listProfileTests = profileTests.ToList();
            var profileTestModels = mapper.Map<List<Common.Libraries.EntityModels.ProfileTest>>(listProfileTests);

            var covidDemand = appService.GetLatestDemand(profileId, DemandType.CovidScreening);
            var covidDemandModel = mapper.Map<Common.Libraries.EntityModels.ProfileTestDemand>(covidDemand);

            var upcomingDemands = new List<ProfileTestDemand>();
            // Upcoming demands are fetched only when there is no latest COVID screening demand.
            // Otherwise an empty list is mapped.
            if (covidDemand == null)
                upcomingDemands = appService.GetUpcomingDemands(profileId);
            
            var upcomingDemandModels = mapper.Map<List<Common.Libraries.EntityModels.ProfileTestDemand>>(upcomingDemands);

            var profileEvent = appService.GetCurrentEvent(profileId);
            var profileEventModel = mapper.Map<Common.Libraries.EntityModels.ProfileEvent>(profileEvent);

            // Events with a DeletedOn value are left out.
            var profileEvents = realm.All<ProfileEvent>().Where(x => x.DeletedOn == null && x.ProfileId == profileId);
            var profileEventModels = mapper.Map<List<Common.Libraries.EntityModels.ProfileEvent>>(profileEvents);
            var account = appService.GetCurrentAccount();
            var isSingleProfileAccount = account.IsSingleProfileUser();
            var normativeDataHelper = new NormativeDataHelper(normativeStats);


            // Cognitive and fall-risk demands are always null here, and IsBaselineSession is
            // always false.
            return new WebProfileBuilder(normativeDataHelper, covidCorrectResponses, redYellowMeasureDifferences)
            {
                Profile = profileModel,
                ProfileTests = profileTestModels,
                CognitiveDemand = null,
                FallRiskDemand = null,
                CovidDemand = covidDemandModel,
                UpcomingDemands = upcomingDemandModels,
                CurrentEvent = profileEventModel,
                ProfileEvents = profileEventModels,
                Measures = holder.AllMeasures,
                Protocols = holder.AllProtocols,
                IsBaselineSession = false,
                OrganizationSurveys = holder.AllSurveys,
                Organization = holder.Organization,
                IsSingleProfileUser = isSingleProfileAccount
            };
        }
    }

    /// <summary>
    /// Mutable cache of organization-wide models. GetWebProfileBuilder fills it on first use and
    /// reads it on later calls that share the same instance.
    /// </summary>
    public class OrgDataHolder
    {
        public Common.Libraries.EntityModels.Organization Organization;
        public List<Common.Libraries.EntityModels.OrganizationProtocol> AllProtocols;
        public List<Common.Libraries.EntityModels.RegulationMeasure> AllMeasures;
        public List<Common.Libraries.EntityModels.OrganizationSurvey> AllSurveys;
    }
}
