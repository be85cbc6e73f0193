/*
 * Exposes the help page address, built by appending "/help" to the content base URL.
 */
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        public string Title { get; } = "Help";

        public HelpViewModel()
        {
            Url = App.GetContentV2BaseUrl() + "/help";
        }

        public string Url { get; }
    }
}
