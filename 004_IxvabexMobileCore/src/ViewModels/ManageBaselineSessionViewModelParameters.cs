/*
 * Carries two settable values, a mass-baseline flag and an optional profile id, as a plain
 * parameter object with no behavior of its own.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Realms;
using Plugin.LocalNotifications;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ManageBaselineSessionViewModelParameters
    {
        public bool IsMassBaseline { get; set; }
        public int? ProfileId { get; set; }
    }
}
