/*
 * Request object wrapping one email address string. It does no validation of its own, so the text
 * is passed on as given.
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
    public class CheckEmailAddressRequest
    {
        public string Email { get; set; }
    }
}
