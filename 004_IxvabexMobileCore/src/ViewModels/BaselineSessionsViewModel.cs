/*
 * Lists unexpired baseline sessions of one kind, mass or individual, chosen by the bool passed to
 * Prepare, and opens the code builder to create new ones. Initialize loads with IsLoading set
 * around the load, and ViewAppearing reloads whenever the view shows while no load is marked in
 * progress. ReloadDataAsync fetches sessions, keeps those matching the kind and not yet ended, and
 * attaches Group entities from the local Realm. It then publishes them sorted by descending Id.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaselineSessionTypes = Ixvabex.Mobile.Core.Entities.BaselineSessionTypes;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class BaselineSessionsViewModel : BaseViewModel<bool>
    {
        private bool _isMassBaseline;

        public string Title
        {
            get
            {
                if (_isMassBaseline)
                    return AppEnvironment.IsImpairment ? "New Employee Codes" : "Baseline Sessions";
                else
                    return "Individual Remote Testing";
            }
        }

        public bool ShowAddButton => true;

        /// <summary>
        /// Starting true keeps IsEmpty and HasData both false until the first load finishes.
        /// </summary>
        private bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetProperty(ref _isLoading, value);
                RaisePropertyChanged(nameof(IsEmpty));
                RaisePropertyChanged(nameof(HasData));
            }
        }

        /// <summary>
        /// IsEmpty and HasData are never both true; both are false while loading.
        /// </summary>
        public bool IsEmpty => !IsLoading && !sessions.Any();

        public bool HasData => !IsLoading && sessions.Any();

        public List<BaselineSession> Sessions
        {
            get => sessions;
            set
            {
                // IsEmpty and HasData depend on the list, so they are re-raised with it.
                SetProperty(ref sessions, value);
                RaisePropertyChanged(nameof(IsEmpty));
                RaisePropertyChanged(nameof(HasData));
            }
        }

        /// <summary>
        ///     Create a new session command
        /// </summary>
        public IMvxAsyncCommand CreateSessionCommand { get; }

        /// <summary>
        /// Starts as an empty list so IsEmpty and HasData can be evaluated before the first load.
        /// </summary>
        List<BaselineSession> sessions = new List<BaselineSession>();

        public BaselineSessionsViewModel()
        {
            CreateSessionCommand = new MvxAsyncCommand(NavigateToCreateSession);
        }

        #region Lifecycle

        public override async Task Initialize()
        {
            IsLoading = true;
            await ReloadDataAsync();
            IsLoading = false;
        }

        /// <summary>
        /// Skips reloading while IsLoading is true, which covers the load started by Initialize.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            // Reload on appear
            if (!IsLoading)
            {
                await ReloadDataAsync();
            }
        }

        #endregion Lifecycle

        private async Task ReloadDataAsync()
        {
            var result = await App.RetrieveBaselineSessionsAsync();
            // On failure the previous list is kept; after a failed first load IsLoading still
            // turns false, so the empty state shows.
            if (result.IsFailure)
            {
                // Connection issue
                return;
            }

            // Keeps sessions whose EndsOn is after the current UTC time and whose type's mass flag
            // equals the one passed to Prepare.
            List<BaselineSession> matches = result.Value
                .Where(x => x.EndsOn > System.DateTime.UtcNow && ((BaselineSessionTypes)x.BaselineSessionTypeId.Value).IsMassSession() == _isMassBaseline)
                .ToList();

            var realm = App.GetRealmInstance();

            var groups = realm.All<Group>().ToArray();

            foreach (BaselineSession session in matches)
            {
                // A GroupId of 0 skips the lookup; an ID with no stored Group sets Group to null.
                if (session.GroupId != 0)
                    session.Group = groups.FirstOrDefault(i => i.Id == session.GroupId);
            }

            // Highest Id first.
            Sessions = matches.OrderByDescending(x => x.Id).ToList();
        }

        public override void Prepare(bool parameter)
        {
            _isMassBaseline = parameter;
        }

        public string NoBaselineSessionsText
        {
            get
            {
                if (_isMassBaseline)
                    return AppEnvironment.IsImpairment ? "No Employee Codes" : "No Mass Baseline Sessions";
                else
                    return "No Remote Sessions";
            }
        }

        public string NewBaselineSessionText
        {
            get
            {
                if (AppEnvironment.IsImpairment)
                    return "To add new employees, tap (+) above to create a New Employee Code";
                else
                    return "To create a new session, tap (+) above";
            }
        }

        public async Task NavigateToCreateSession()
        {
            // The group-code flag follows the list kind, so a mass list creates group codes.
            var parameters = new CodeBuilderViewModelParameters
            {
                IsGroupCode = _isMassBaseline,
                ProfileId = -1
            };

            await Navigation.Navigate<AbstractCodeBuilderViewModel, CodeBuilderViewModelParameters>(parameters, new MvxBundle(new Dictionary<string, string>()
            {
                {"TransitionModeKey", "TransitionModeAppearAnimated"}
            }));
        }
    }
}
