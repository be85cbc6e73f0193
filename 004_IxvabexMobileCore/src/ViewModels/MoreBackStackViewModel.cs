/*
 * Declares a view model deriving from BaseViewModel with only an empty parameterless constructor,
 * adding no state or behavior of its own.
 */
using System.ComponentModel.DataAnnotations;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class MoreBackStackViewModel : BaseViewModel
    {
        public MoreBackStackViewModel()
        {
        }
    }
}
