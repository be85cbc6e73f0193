/*
 * Names five organization connection states numbered 1 to 5, so zero matches none.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum OrgConnectStatus
    {
        Requested = 1,
        Approved = 2,
        Declined = 3,
        Expired = 4,
        Deleted = 5
    }
}
