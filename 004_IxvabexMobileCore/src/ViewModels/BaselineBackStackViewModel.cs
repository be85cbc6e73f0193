/*
 * Declares a view model with an empty parameterless constructor and nothing beyond what
 * BaseViewModel supplies.
 */
using Microsoft.AppCenter.Analytics;
using Realms;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class BaselineBackStackViewModel : BaseViewModel
    {
        public BaselineBackStackViewModel() : base()
        {
        }
    }
}
