/*
 * Sports-edition testing service that adds nothing to TestingService except SportsApp, which casts
 * the inherited App to SportsAppService and throws if App is another type.
 */
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using Realms;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Core.Sports.Services
{
    public class SportsTestingService : TestingService
    {
        protected SportsAppService SportsApp => (SportsAppService)App;
    }
}
