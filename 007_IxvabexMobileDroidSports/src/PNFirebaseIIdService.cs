/*
 * Registers the plugin's PNFirebaseMessagingService unchanged as a non-exported service for the
 * instance ID event.
 */
using Android.App;
using Plugin.FirebasePushNotification;

namespace Ixvabex.Mobile.Droid.Sports
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class PNFirebaseIIdService : PNFirebaseMessagingService
    {
    }
}
