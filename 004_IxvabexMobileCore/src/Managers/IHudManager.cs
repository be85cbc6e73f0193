/*
 * Shows and dismisses a progress overlay, and opens an app URL with the given dialogs.
 */
using Acr.UserDialogs;

namespace Ixvabex.Mobile.Core.Managers
{
    public interface IHudManager
    {
        void Show(string message, bool allowInteraction = false);

        void Dismiss();

        void GoToApp(string url, IUserDialogs dialogs);
    }
}
