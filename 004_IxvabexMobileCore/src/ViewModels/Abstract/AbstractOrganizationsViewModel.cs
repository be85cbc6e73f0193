/*
 * Exposes a bindable Json string; each assignment goes through SetProperty and then raises a
 * change notification for Json explicitly.
 */
using Ixvabex.Mobile.Core.Services;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
	public abstract class AbstractOrganizationsViewModel : BaseViewModel
	{
		#region Model Properties

		private string _json;
		public string Json
		{
			get { return _json; }
			set
			{
				SetProperty(ref _json, value);
				RaisePropertyChanged(() => Json);
			}
		}
        #endregion Model Properties
    }
}
