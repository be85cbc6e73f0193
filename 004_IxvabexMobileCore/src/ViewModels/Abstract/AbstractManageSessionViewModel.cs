/*
 * Base for session management screens. Prepare stores the navigation parameters, and Session reads
 * the SessionModel out of them. The class exposes three JSON strings for the UI (general, session
 * and session detail) and a ShouldRefresh check that subclasses can use to throttle reloads
 * against LastRefreshDate.
 */
using System;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

using Newtonsoft.Json;

using Realms;

using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.Utils.Result;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractManageSessionViewModel : BaseViewModel<ManageSessionViewModelParameters>
    {
        #region VM Properties
        /// <summary>
        /// Throws if read before Prepare has set Parameter.
        /// </summary>
        protected SessionModel Session { get { return Parameter.SessionModel; } }

        public ManageSessionViewModelParameters Parameter { get; set; }

        /// <summary>
        /// This gets the Json properties which is used to populate the UI
        /// </summary>
        private string _json;
        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); RaisePropertyChanged(() => Json); }
        }

        private string _sessionJson;
        public string SessionJson
        {
            get { return _sessionJson; }
            set { SetProperty(ref _sessionJson, value); RaisePropertyChanged(() => SessionJson); }
        }

        private string _sessionDetailJson;
        public string SessionDetailJson
        {
            get { return _sessionDetailJson; }
            set { SetProperty(ref _sessionDetailJson, value); RaisePropertyChanged(() => SessionDetailJson); }
        }
        #endregion

        /// <summary>
        /// Compared against DateTime.UtcNow, so it must be set in UTC for ShouldRefresh to measure
        /// the real interval.
        /// </summary>
        public DateTime LastRefreshDate { get; set; }

        private static readonly TimeSpan LastRefreshThreshold = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Returns true only once more than ten seconds have passed since LastRefreshDate. For
        /// example, with a last refresh at 12:00:00 UTC it returns false at 12:00:10 and true at
        /// 12:00:11. With LastRefreshDate left at its default minimum value it always returns true.
        /// </summary>
        public bool ShouldRefresh()
        {
            if (DateTime.UtcNow > LastRefreshDate.Add(LastRefreshThreshold)) return true; else return false;
        }

        // Base constructor
        protected AbstractManageSessionViewModel() : base() { }

        /// <summary>
        /// Stores the parameters unchecked, so a null parameter makes Session throw later.
        /// </summary>
        public override void Prepare(ManageSessionViewModelParameters parameter)
        {
            Parameter = parameter;
        }
    }

    public class ManageSessionViewModelParameters
    {
        public SessionModel SessionModel { get; set; }
    }
}
