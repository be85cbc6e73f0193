namespace Ixvabex.Mobile.Core.Enums
{
    /// <summary>
    /// Member names carry the counts; the stored values are 1 to 3.
    /// </summary>
    public enum NumberCountingType
    {
        NumberCounting15 = 1,
        NumberCounting20 = 2,
        NumberCounting24 = 3
    }
}
