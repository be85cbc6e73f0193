/*
 * Marks a selectable row as a protocol (0) or a measure (1).
 */
namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public enum ProtocolSelectItemTypes
    {
        Protocol = 0,
        Measure = 1
    }
}
