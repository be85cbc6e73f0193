/*
 * Registers the Realm object types this edition stores as Realm's default schema types, in a
 * single call to RealmSchema.AddDefaultTypes. Initialize keeps no state of its own, so it only
 * passes the list of types on to Realm.
 */
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels;
using System;

using UpgradeTrigger = System.Action<Realms.Migration, Realms.Schema.ObjectSchema>;

internal class RealmModuleInitializer
        {
            public static void Initialize()
            {
                // A stored type left out of this array is not added by this call. Any new
                // persisted entity or settings model has to be listed here, next to the existing
                // entities and TestSettingsModel.
                Realms.Schema.RealmSchema.AddDefaultTypes(new[]{
                    typeof(TestSettingsModel),
                    typeof(Account),
                    typeof(AccountActivityLog),
                    typeof(AccountOrganization),
                    typeof(AccountProfile),
                    typeof(Group),
                    typeof(GroupPreferences),
                    typeof(MobileWebview),
                    typeof(Organization),
                    typeof(OrganizationProtocol),
                    typeof(OrganizationProtocolItem),
                    typeof(OrganizationSurvey),
                    typeof(OrganizationSurveyItem),
                    typeof(OrganizationSurveyItemAnswer),
                    typeof(OrgConnect),
                    typeof(Profile),
                    typeof(ProfileEvent),
                    typeof(ProfileTest),
                    typeof(ProfileTestDemand),
                    typeof(ProfileTestResult),
                    typeof(Protocol),
                    typeof(ProtocolTest),
                    typeof(RegulationMeasure),
                    typeof(RegulationMeasureTest),
                });
            }
        }
