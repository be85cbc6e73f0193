/*
 * Adds a NeedsSync flag on top of the sync operation.
 */
namespace Ixvabex.Mobile.Core.Entities.Interfaces
{
    public interface ISyncUpdatable : ISyncEntity
    {
        bool NeedsSync { get; set; }
    }
}
