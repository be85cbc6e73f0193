/*
 * View-side model for one account's notification setting on a baseline session. It carries the
 * account holder's first and last name for display, alongside the fields the entity stores.
 * ToApiModel turns it back into a BaselineSessionAccountNotification entity.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.Models
{
    public class BaselineSessionAccountNotificationModel
    {
        public int? Id { get; set; }
        public int AccountId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? BaselineSessionId { get; set; }
        public int CommunicationTypeId { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Copies the five shared fields into a new entity and drops FirstName and LastName. A null
        /// Id or BaselineSessionId passes through as null.
        /// </summary>
        public BaselineSessionAccountNotification ToApiModel()
        {
            return new BaselineSessionAccountNotification
            {
                Id = this.Id,
                AccountId = this.AccountId,
                BaselineSessionId = this.BaselineSessionId,
                CommunicationTypeId = this.CommunicationTypeId,
                IsEnabled = this.IsEnabled
            };
        }
    }
}
