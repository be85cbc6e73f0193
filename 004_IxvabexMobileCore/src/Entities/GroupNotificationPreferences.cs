namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// A group's notification settings as exchanged with the groups notification-preferences
    /// endpoints; nothing in the app reads its fields.
    /// </summary>
    public class GroupNotificationPreferences
    {
    }
}
