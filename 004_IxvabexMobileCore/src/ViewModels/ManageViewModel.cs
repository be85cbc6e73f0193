/*
 * Declares a view model deriving from BaseViewModel with only an empty parameterless constructor,
 * so everything it does comes from the base class.
 */
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Managers;
using MvvmCross.ViewModels;
using Realms;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestCalculation;
using Plugin.LocalNotifications;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ManageViewModel : BaseViewModel
    {
        public ManageViewModel()
        {
        }
    }
}
