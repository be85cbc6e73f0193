/*
 * Names four kinds of organization connection numbered 1 to 4, so zero matches none.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum OrgConnectType
    {
        AMP = 1,
        RemoteCareProvider = 2,
        ConnectedOrganization = 3,
        EnterpriseAdmin = 4
    }
}
