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
        Covid19Profile = 4,
        // Sports names; User is the standard account, the others are taken past Patient = 5 (003 copy).
        User = Basic,
        Assistant = 6,
        Coach = 7,
        SafetyCoach = 8
    }
}
