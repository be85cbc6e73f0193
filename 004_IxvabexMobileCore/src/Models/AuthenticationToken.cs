/*
 * Data holder that pairs a token string with the user's identifier, display name and expiry
 * moment. The expiry is a DateTimeOffset, so its UTC offset is kept with it.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;

namespace Ixvabex.Mobile.Core.Models
{
    public class AuthenticationToken
    {
        public string DisplayName { get; set; }

        public DateTimeOffset ExpiresOn { get; set; }

        public string Token { get; set; }

        public string UserId { get; set; }

    }
}
