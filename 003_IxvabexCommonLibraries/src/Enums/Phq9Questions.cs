namespace Ixvabex.Common.Libraries.Enums
{
    /// <summary>
    /// Item positions of the PHQ-9 survey: items One to Nine are scored, Ten is only flagged.
    /// </summary>
    public enum Phq9Questions
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10
    }
}
