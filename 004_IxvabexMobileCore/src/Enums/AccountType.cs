namespace Ixvabex.Mobile.Core.Enums
{
    /// <summary>
    /// Stored as AccountTypeId ints, so keep the values fixed.
    /// </summary>
    public enum AccountType
    {
        Basic = 1,
        Employee = 2,
        Supervisor = 3,
        Covid19Profile = 4
    }
}
