/*
 * Adds the pending sync operation to an entity's identity fields.
 */
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities.Interfaces
{
    public interface ISyncEntity : IEntity
    {
        SyncOperation SyncOperation { get; set; }
    }
}
