/*
 * Base for the profile create and edit screen. Prepare stores the parameters, and the accessors
 * for profile id, creating group, new-profile flag and account-creation flag read straight from
 * them. It also provides the JSON string for the UI, a ten-second ShouldRefresh throttle and a
 * DismissCommand that closes the screen.
 */
using System;

using MvvmCross.Commands;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

using Newtonsoft.Json;

using Realms;

using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils.Result;
using Microsoft.AppCenter.Analytics;
using Realms.Exceptions;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractNewManageProfileViewModel : BaseViewModel<NewManageProfileViewModelParameters>
    {
        public NewManageProfileViewModelParameters Parameter { get; set; }

        /// <summary>
        /// Current profile id
        /// </summary>
        protected int ProfileId { get { return Parameter.ProfileId; } }
        /// <summary>
        /// Null when the caller gave no group. Like the other accessors, it throws if read before
        /// Prepare has run.
        /// </summary>
        protected int? CreatedInGroupId { get { return Parameter.CreatedInGroupId; } }

        /// <summary>
        /// Flag for if this is a new profile
        /// </summary>
        public bool IsNewProfile { get { return Parameter.IsNewProfile; } }

        public bool IsAccountCreationEnabled { get { return Parameter.IsAccountCreationEnabled; } }

        /// <summary>
        /// This gets the Json properties which is used to populate the UI
        /// </summary>
        private string _json;
        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); RaisePropertyChanged(() => Json); }
        }

        public DateTime LastRefreshDate { get; set; }

        private static readonly TimeSpan LastRefreshThreshold = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Works the same way as the session screen's throttle: it returns false until ten seconds
        /// after LastRefreshDate in UTC. A refresh stamped 08:30:00 gives true only after 08:30:10.
        /// </summary>
        public bool ShouldRefresh()
        {
            if (DateTime.UtcNow > LastRefreshDate.Add(LastRefreshThreshold)) return true; else return false;
        }

        public IMvxAsyncCommand DismissCommand { get; protected set; }

        // Base constructor
        public AbstractNewManageProfileViewModel() : base() 
        {
            // The command awaits the NavigationWrapper's Close on this view model.
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        public override void Prepare(NewManageProfileViewModelParameters parameter)
        {
            Parameter = parameter;
        }
    }

    public class NewManageProfileViewModelParameters
    {
        /// <summary>
        /// Not nullable, so a caller that leaves it unset passes 0.
        /// </summary>
        public int ProfileId { get; set; }

        public bool IsNewProfile { get; set; }

        public int? CreatedInGroupId { get; set; }

        public bool IsAccountCreationEnabled { get; set; }
    }
}
