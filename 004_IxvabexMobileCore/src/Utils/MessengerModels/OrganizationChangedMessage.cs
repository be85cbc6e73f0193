/*
 * A payload-free MvvmCross messenger message: subscribers learn only that it was sent and by whom.
 */
using MvvmCross.Plugin.Messenger;

namespace Ixvabex.Mobile.Core.Utils.MessengerModels
{
    public class OrganizationChangedMessage : MvxMessage
    {
        public OrganizationChangedMessage(object sender) : base(sender)
        {
        }
    }
}
