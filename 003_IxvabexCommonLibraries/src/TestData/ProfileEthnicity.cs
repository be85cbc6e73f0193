/*
 * Names two ethnicity answers numbered 1 and 2, and each Description spells its name with spaces,
 * such as "Not Hispanic or Latino".
 */
using System.ComponentModel;

namespace Ixvabex.Common.Libraries.TestData
{
    public enum ProfileEthnicity
    {
        [Description("Hispanic or Latino")]
        HispanicOrLatino = 1,
        [Description("Not Hispanic or Latino")]
        NotHispanicOrLatino = 2
    }
}
