namespace Ixvabex.Common.Libraries.TestData
{
    /// <summary>
    /// From 0 to 5, even values are word stimuli and odd values are colour stimuli. Values 6 to 8
    /// are all colour stimuli.
    /// </summary>
    public enum CuedStroopSimulusType
    {
        WordNeutral = 0,
        ColorNeutral = 1,
        WordCongruent = 2,
        ColorCongruent = 3,
        WordIncongruent = 4,
        ColorIncongruent = 5,
        ColorNeutralFatigue = 6,
        ColorNeutralDrug = 7,
        ColorNeutralAlcohol = 8
    }
}
