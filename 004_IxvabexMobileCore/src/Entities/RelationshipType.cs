/*
 * Names five relationship kinds with fixed values one to five, leaving zero unnamed.
 */
namespace Ixvabex.Mobile.Core.Entities
{
    public enum RelationshipType
    {
        Employee = 1,
        Supervisor = 2,
        Parent = 3,
        Covid19Profile = 4,
        Self = 5
    }
}
