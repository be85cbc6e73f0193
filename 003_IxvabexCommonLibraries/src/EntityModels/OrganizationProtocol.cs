/*
 * Pairs an organization protocol's numeric id with its display name.
 */
namespace Ixvabex.Common.Libraries.EntityModels
{
    public class OrganizationProtocol
    {
        public int OrganizationProtocolId { get; set; }
        public string Name { get; set; }
    }
}
