/*
 * Base view model for a sessions list. It holds Json and SessionsJson for the view and uses
 * ShouldRefresh to space out reloads, while subclasses supply the actions behind
 * ShowActionsCommand.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractSessionsViewModel : BaseViewModel
    {
        string _json;
        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
                RaisePropertyChanged(nameof(Json));
            }
        }
        string _sessionsJson;
        public string SessionsJson
        {
            get => _sessionsJson;
            set
            {
                SetProperty(ref _sessionsJson, value);
                RaisePropertyChanged(nameof(SessionsJson));
            }
        }
        static readonly TimeSpan LastRefreshThreshold = new TimeSpan(0, 0, 2);
        public DateTime? LastRefreshDate { get; set; }
        /// <summary>
        /// True when no refresh has been recorded yet or more than two seconds have passed since
        /// the last one; for example, a refresh at second t gives false at t+1 and true at t+3.
        /// </summary>
        public bool ShouldRefresh()
        {
            if (!LastRefreshDate.HasValue || DateTime.UtcNow > LastRefreshDate.Value.Add(LastRefreshThreshold)) return true;
            return false;
        }

        public AbstractSessionsViewModel()
        {
            ShowActionsCommand = new MvxCommand(ShowActions);
        }

        protected abstract void ShowActions();

        public IMvxCommand ShowActionsCommand { get; }
    }
}
