/*
 * Score units numbered 1 to 4. The default value 0 has no name.
 */
namespace Ixvabex.Common.Libraries.Helpers
{
    public enum ScoreType
    {
        IxvabexScore = 1,
        Milliseconds = 2,
        Seconds = 3,
        Percent = 4
    }
}
