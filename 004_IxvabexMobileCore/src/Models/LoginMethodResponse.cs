/*
 * Response data describing how an email address signs in: an authentication source type id, a SAML
 * partner name, and whether plain username and password login is also allowed.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.Models
{
    public class LoginMethodResponse
    {
        public string EmailAddress { get; set; }
        public int AuthenticationSourceTypeId { get; set; }
        public string SamlPartnerName { get; set; }
        public bool AllowIxvabexUsernamePassword { get; set; }
    }
}
