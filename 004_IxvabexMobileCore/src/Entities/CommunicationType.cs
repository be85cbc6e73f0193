/*
 * Names three communication channels with fixed values from one, leaving zero unnamed.
 */
namespace Ixvabex.Mobile.Core.Entities
{
    public enum CommunicationType
    {
        Email = 1,
        Sms = 2,
        PushNotification = 3
    }
}
