/*
 * Identity every entity exposes: a numeric Id and a string ClientId.
 */
namespace Ixvabex.Mobile.Core.Entities.Interfaces
{
    public interface IEntity
    {
        string ClientId { get; set; }

        int Id { get; set; }
    }
}
