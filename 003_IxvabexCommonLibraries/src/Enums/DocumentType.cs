/*
 * Names two terms documents numbered 1 and 2, so zero matches neither.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum DocumentType
    {
        IxvabexUserTerms = 1,
        IxvabexVisaOrganizationTerms = 2
    }
}
