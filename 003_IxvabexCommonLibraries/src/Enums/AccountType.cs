/*
 * Names five account kinds with explicit values 1 to 5, and each Description attribute gives
 * readable text, such as "Covid-19 Profile" for Covid19Profile.
 */
using System.ComponentModel;

namespace Ixvabex.Common.Libraries.Enums
{
    public enum AccountType
    {
        [Description("Basic")]
        Basic = 1,
        [Description("Employee")]
        Employee = 2,
        [Description("Supervisor")]
        Supervisor = 3,
        [Description("Covid-19 Profile")]
        Covid19Profile = 4,
        [Description("Patient")]
        Patient = 5,
    }
}
