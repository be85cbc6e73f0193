/*
 * A form for creating a code (a BaselineSession) either for a whole group (mass baseline) or for
 * one profile. Here -1 as ProfileId means a new profile. Prepare copies the navigation parameters
 * and may preset the protocol from the profile. Initialize then fills the pickers from the local
 * Realm database and sets the default end date. The OnClick handlers open dialogs and write the
 * nullable selection properties, whose setters also refresh the matching display strings.
 * SaveAsync checks the fields that apply to the current mode, derives the session type, sends the
 * session through App.CreateAsync and closes the view only when that call reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ManageBaselineSessionViewModel : BaseViewModel<ManageBaselineSessionViewModelParameters>
    {
        private int? _groupId;
        private int? _protocolId;
        private int? _profileId;
        /// <summary>
        /// Set only in Initialize and used as StartsOn when saving; no dialog changes it.
        /// </summary>
        private DateTime? _startDate;
        private DateTime? _endDate;
        private bool? _eventTest;
        private bool _showGroups;
        private bool _showSessionType;
        private bool? _isSingleTest;

        public ManageBaselineSessionViewModel()
        {
            SaveCommand = new MvxAsyncCommand(SaveAsync);
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        public string Title { get; } = "Create Code";

        public bool ShowProtocols => true;
        /// <summary>
        /// Mass mode has no single profile or baseline/event choice, so these pickers are hidden
        /// and SaveAsync takes the group branch.
        /// </summary>
        public bool ShowProfiles => !IsMassBaseline;
        public bool ShowEndDate => true;
        public bool ShowEventOption => !IsMassBaseline;
        public bool IsMassBaseline { get; set; }

        public List<KeyValuePair<object, string>> PickerGroups { get; set; }
        public List<KeyValuePair<object, string>> PickerProtocols { get; set; }
        public List<KeyValuePair<object, string>> PickerProfiles { get; set; }
        /// <summary>
        /// Setters that feed a display string raise that string's change too, since the string is
        /// computed and has no change event of its own.
        /// </summary>
        public int? GroupId
        {
            get => _groupId;
            set
            {
                SetProperty(ref _groupId, value);
                RaisePropertyChanged(nameof(GroupDisplay));
            }
        }
        public int? ProtocolId
        {
            get => _protocolId;
            set
            {
                SetProperty(ref _protocolId, value);
                RaisePropertyChanged(nameof(ProtocolDisplay));
            }
        }
        public int? ProfileId
        {
            get => _profileId;
            set
            {
                SetProperty(ref _profileId, value);
                RaisePropertyChanged(nameof(ProfileDisplay));
            }
        }
        public DateTime? EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value);
        }
        public bool? EventTest
        {
            get => _eventTest;
            set
            {
                SetProperty(ref _eventTest, value);
                RaisePropertyChanged(nameof(EventOptionDisplay));
            }
        }

        public bool ShowGroups
        {
            get => _showGroups;
            set
            {
                SetProperty(ref _showGroups, value);
                RaisePropertyChanged(nameof(ShowGroups));
                RaisePropertyChanged(nameof(GroupDisplay));
            }
        }

        public bool ShowSessionType
        {
            get => _showSessionType;
            set
            {
                SetProperty(ref _showSessionType, value);
                RaisePropertyChanged(nameof(ShowSessionType));
            }
        }

        public bool? IsSingleTest
        {
            get => _isSingleTest;
            set
            {
                SetProperty(ref _isSingleTest, value);
                RaisePropertyChanged(nameof(SessionTypeDisplay));
            }
        }

        /// <summary>
        /// Picker keys are boxed ints, so the cast to int? unboxes them. A null GroupId matches no
        /// key and shows "Tap to select".
        /// </summary>
        public string GroupDisplay => PickerGroups.Any(i => (int?)i.Key == GroupId) ? PickerGroups.FirstOrDefault(i => (int?)i.Key == GroupId).Value : "Tap to select";
        public string ProtocolDisplay => PickerProtocols.Any(i => (int?)i.Key == ProtocolId) ? PickerProtocols.FirstOrDefault(i => (int?)i.Key == ProtocolId).Value : "Tap to select";
        
        public string ProfileDisplay
        {
            get
            {
                // -1 is the "+ New Profile" row added in OnClickProfiles; it is not in
                // PickerProfiles, so it needs its own label here.
                if (ProfileId == -1) return "+ New Profile";

                return PickerProfiles.Any(i => (int?)i.Key == ProfileId) ? PickerProfiles.FirstOrDefault(i => (int?)i.Key == ProfileId).Value : "Tap to select";
            }
        }

        public string EventOptionDisplay => !EventTest.HasValue ? "Tap to select" :
                                                  EventTest.Value ? "Event" : "Baseline";

        public string SessionTypeDisplay => !IsSingleTest.HasValue ? "Tap to select" : 
                                                  IsSingleTest.Value ? "Screening" : "Assessment";

        public string CreateBaselineText => AppEnvironment.IsSports
            ? "To create a new code, please specify the information below. After creation, a random code will be assigned to give out to participants."
            : "To add new employees, select the group where the new employees will be assigned. Multiple employees can use the same code and they will be assigned to the same group.";

        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand DismissCommand { get; }
        
        /// <summary>
        /// Runs before Initialize. SetProtocolToDefault may therefore preset ProtocolId from the
        /// passed profile before the pickers exist.
        /// </summary>
        public override void Prepare(ManageBaselineSessionViewModelParameters parameter)
        {
            IsMassBaseline = parameter.IsMassBaseline;
            ProfileId = parameter.ProfileId;
            SetProtocolToDefault();
        }
        
        public override Task Initialize()
        {
            var realm = App.GetRealmInstance();
            var orgId = App.GetCurrentOrganization().Id;

            // The two flags split the cases: in mass mode or for a new profile (-1) the group
            // picker shows and session type hides; for an existing profile it is the other way
            // round.
            ShowSessionType = !IsMassBaseline && ProfileId != -1;
            ShowGroups = IsMassBaseline || ProfileId == -1;

            // Groups with Id 0 or below are left out, as are groups of other organizations.
            var groups = realm.All<Group>().Where(i => i.Id > 0 && i.OrganizationId == orgId).OrderBy(i => i.Name).ToList();
            PickerGroups = groups.Select(i => new KeyValuePair<object, string>(i.Id, i.Name)).ToList();

            if (ShowProtocols)
            {
                // The first ToList runs the query, so the sort by Name happens in memory on the
                // non-deleted protocols.
                var protocols = realm.All<OrganizationProtocol>().Where(i => i.OrganizationId == orgId && !i.IsDeleted).ToList().OrderBy(i => i.Name).ToList();
                PickerProtocols = protocols.Select(i => new KeyValuePair<object, string>(i.Id, i.Name)).ToList();
            }

            if (ShowProfiles)
            {
                // Ordered by LastName here; OnClickProfiles sorts the rows again by display Name.
                var profiles = realm.All<Profile>().Where(i => i.OrganizationId == orgId).OrderBy(i => i.LastName).ToList();
                PickerProfiles = profiles.Select(i => new KeyValuePair<object, string>(i.Id, i.Name)).ToList();
            }

            if (ShowEndDate)
            {
                // Example: if the converted current time is any moment on day D, the start is D at
                // 00:00 and the end is D+1 at 23:59:59. Adding two days and subtracting one second
                // keeps the end inside day D+1.
                var currentDate = Extensions.Extensions.UTCTimeToCentralStandardTime(DateTime.UtcNow);
                _startDate = currentDate.Date;
                EndDate = currentDate.Date.AddDays(2).AddSeconds(-1);
            }

            // Group and event choice always start empty, so the user must pick them before saving.
            EventTest = null;
            GroupId = null;
 
            // Mass sessions are never single tests; in profile mode the choice stays open.
            if (IsMassBaseline) IsSingleTest = false;
            else IsSingleTest = null;
            
            return base.Initialize();
        }
        
        /// <summary>
        /// Each failed check shows an alert and returns before anything is created. When all checks
        /// pass, every path has left GroupId with a value, so GroupId.Value below cannot throw.
        /// </summary>
        private async Task SaveAsync()
        {
            if (ShowProfiles)
            {
                if (!ProfileId.HasValue)
                {
                    ShowErrorAlert("Profile is required. If this is intended for a new profile, please select \"+ New Profile\".", "Error");
                    return;
                }
                // A new profile has no groups yet, so the user must pick one.
                if (ProfileId == -1 && !GroupId.HasValue)
                {
                    ShowErrorAlert("Please choose a Group for the new profile.", "Error");
                    return;
                }
                if (!EndDate.HasValue)
                {
                    ShowErrorAlert("End Date is required.", "Error");
                    return;
                }
                if (!EventTest.HasValue)
                {
                    ShowErrorAlert("Baseline or Event is required.", "Error");
                    return;
                }
                if (!ShowProtocols) ProtocolId = null;
                if (ShowProtocols && !ProtocolId.HasValue)
                {
                    ShowErrorAlert("Protocol is required.", "Error");
                    return;
                }
                
                // For an existing profile the group is never taken from the picker. It is
                // overwritten with the profile's first group, and saving is refused if the profile
                // has none.
                if (ProfileId != -1)
                {
                    var realm = App.GetRealmInstance();
                    var profile = realm.All<Profile>().FirstOrDefault(i => i.Id == ProfileId);
                    var group = profile?.Groups?.FirstOrDefault();
                    GroupId = group?.Id;
                    if (!GroupId.HasValue && ProfileId.HasValue)
                    {
                        ShowErrorAlert("Profile must belong to at least one group to be assigned a code.", "Error");
                        return;
                    }
                }
            }
            else
            {
                // Clears any profile passed in through Prepare so that a mass session is not tied
                // to one profile.
                ProfileId = null;
                if (!EndDate.HasValue)
                {
                    ShowErrorAlert("End Date is required.", "Error");
                    return;
                }
                if (!GroupId.HasValue)
                {
                    ShowErrorAlert("Group is required.", "Error");
                    return;
                }
                if (!ProtocolId.HasValue)
                {
                    ShowErrorAlert("Protocol is required.", "Error");
                    return;
                }
            }

            BaselineSessionTypes sessionType;
            // Mass mode: a protocol whose LegacyProtocolId is 28 gets Covid19SurveySession.
            // Otherwise the organization's IsExpeditedBaselineEnabled flag picks GroupSession over
            // OldMassBaselineSession.
            if (IsMassBaseline)
            {
                var realm = App.GetRealmInstance();
                // This matches on Id, as the protocol picker is keyed by Id.
                var orgProtocol = realm.All<OrganizationProtocol>().FirstOrDefault(i => i.Id == ProtocolId);
                if (orgProtocol?.LegacyProtocolId == 28)
                {
                    sessionType = BaselineSessionTypes.Covid19SurveySession;
                } 
                else if (App.GetCurrentOrganization().IsExpeditedBaselineEnabled)
                {
                    sessionType = BaselineSessionTypes.GroupSession;
                }
                else
                {
                    sessionType = BaselineSessionTypes.OldMassBaselineSession;
                }
            }
            else
            {
                // Profile mode: -1 picks a NewProfile type, any other id an ExistingProfile type.
                // Only IsSingleTest == true gives a SingleTest type; null or false gives a Session
                // type. A new profile never shows the session-type picker, so it gets
                // NewProfileSession unless IsSingleTest was set before.
                if (ProfileId == -1)
                {
                    if (IsSingleTest.HasValue && IsSingleTest.Value)
                    {
                        sessionType = BaselineSessionTypes.NewProfileSingleTest;
                    }
                    else
                    {
                        sessionType = BaselineSessionTypes.NewProfileSession;
                    }
                }
                else
                {
                    if (IsSingleTest.HasValue && IsSingleTest.Value)
                    {
                        sessionType = BaselineSessionTypes.ExistingProfileSingleTest;
                    }
                    else
                    {
                        sessionType = BaselineSessionTypes.ExistingProfileSession;
                    }
                }
            }

            var newSession = new BaselineSession
            {
                ProtocolId = ProtocolId,
                GroupId = GroupId.Value,
                ProfileId = ProfileId == -1 || ProfileId == 0 ? null : ProfileId
            };
            newSession.StartsOn = _startDate ?? DateTime.MinValue;
            // EndDate holds a Central time, so it is converted back to UTC before sending. With no
            // end date both times fall back to DateTime.MinValue.
            newSession.EndsOn = EndDate?.CentralStandardTimeToUTCTime() ?? DateTime.MinValue;

            newSession.BaselineSessionTypeId = (int)sessionType;
            // false is stored for "Baseline" and true for "Event"; mass mode leaves this null.
            newSession.IsNonBaseline = EventTest;
            newSession.OrganizationId = App.CurrentOrgId;

            ShowLoading("Creating...");
            var result = await App.CreateAsync(newSession);
            // The created session is kept for other screens only when the result is a success and
            // carries a value.
            if (result != null && result.IsSuccess && result.Value != null)
            {
                App.LatestCreatedSession = result.Value;
            }
            HideLoading();
            
            // On failure, or on a null result, the view stays open with the entered values and
            // shows no message here.
            if (result?.IsSuccess == true)
                await Navigation.Close(this);
        }
        
        public async Task OnClickEndDate()
        {
            var dateResult = await Dialogs.DatePromptAsync(new DatePromptConfig()
            {
                CancelText = "Close",
                MinimumDate = DateTime.UtcNow.AddDays(-1),
                SelectedDate = EndDate,
                IsCancellable = true,
                OkText = "OK",
                Title = "Select code end date",
                iOSPickerStyle = iOSPickerStyle.Wheels
            });
            
            if (dateResult.Ok)
            {
                // The end date snaps to the last second of the chosen day. Example: picking day D
                // gives D at 23:59:59.
                EndDate = dateResult.SelectedDate.Date.AddDays(1).AddSeconds(-1);
            }
        }

        public async Task OnClickEventOption()
        {
            var buttons = new[] { "Baseline", "Event" };
            // Cancel returns a string that matches neither button, so EventTest keeps its value.
            var selection = await Dialogs.ActionSheetAsync("Baseline or Event?", "Cancel", null, null, buttons);
            
            if (selection == buttons[0]) // Baseline
            {
                EventTest = false;
            }
            else if (selection == buttons[1]) // Event
            {
                EventTest = true;
            }
        }

        public async Task OnClickSessionType()
        {
            var buttons = new[] { "Screening", "Assessment" };
            var selection = await Dialogs.ActionSheetAsync("Screening or Assessment?", "Cancel", null, null, buttons);

            // "Screening" means a single test and "Assessment" a full session; these map to the
            // SingleTest and Session types in SaveAsync.
            if (selection == buttons[0]) // Screening
            {
                IsSingleTest = true;
            }
            else if (selection == buttons[1]) // Assessment
            {
                IsSingleTest = false;
            }
        }

        public async Task OnClickProfiles()
        {
            // The current profile, including -1, is passed as the preselected row.
            var selectedProfile = ProfileId.HasValue ? new List<int> { ProfileId.Value } : new List<int>();

            var profileRows = PickerProfiles.Select(x => new SelectionRow
            {
                Name = x.Value,
                Id = (int)x.Key
            }).ToList();
            profileRows = profileRows.OrderBy(x => x.Name).ToList();
            // The new-profile row goes in after sorting so that it stays first.
            profileRows.Insert(0, new SelectionRow
            {
                Id = -1,
                Name = "+ New Profile"
            });

            var vm = new FullPageSelectViewModel(profileRows, selectedProfile, false, true)
            {
                Title = "Profiles"
            };

            vm.SelectionComplete += (sender, selections) =>
            {
                // An empty or null selection clears ProfileId but leaves ShowGroups as it was.
                ProfileId = selections?.FirstOrDefault();
                if (ProfileId == -1)
                {
                    ShowGroups = true;
                }
                else if (ProfileId != null)
                {
                    ShowGroups = false;
                }

                // This only fills an empty ProtocolId, so a protocol already chosen is kept when
                // the profile changes.
                SetProtocolToDefault();
            };

            await Navigation.Navigate(vm);
        }

        /// <summary>
        /// Takes the protocol stored on the selected profile, only when no protocol is set yet. For
        /// -1 no profile matches, so ProtocolId stays null.
        /// </summary>
        private void SetProtocolToDefault()
        {
            if (!ProtocolId.HasValue && ProfileId.HasValue)
            {
                var realm = App.GetRealmInstance();
                ProtocolId = realm.All<Profile>().Where(i => i.Id == ProfileId)?.FirstOrDefault()?.ProtocolId;
            }
        }
        
        public class ProtocolRowModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }
    }
}
