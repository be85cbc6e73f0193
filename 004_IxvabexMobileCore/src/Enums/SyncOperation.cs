/*
 * Pending sync action; Unchanged is 0, so a fresh SyncOperationId column reads as Unchanged.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum SyncOperation
    {
        Unchanged = 0,
        Create = 1,
        Update = 2,
        Delete = 3
    }
}
