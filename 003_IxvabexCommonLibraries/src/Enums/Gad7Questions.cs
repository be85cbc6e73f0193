namespace Ixvabex.Common.Libraries.Enums
{
    /// <summary>
    /// Item positions of the GAD-7 survey: items One to Seven are scored, Eight is only flagged.
    /// </summary>
    public enum Gad7Questions
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8
    }
}
