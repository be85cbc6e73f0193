namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// Column names shared by the Realm entities' RealmProperty attributes.
    /// </summary>
    public static class ConstDbColumnNames
    {
        public const string Id = "Id";

        public const string SyncOperation = "SyncOperation";

        public const string IsActive = "IsActive";
    }
}
