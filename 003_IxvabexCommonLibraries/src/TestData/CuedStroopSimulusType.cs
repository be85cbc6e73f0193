namespace Ixvabex.Common.Libraries.TestData
{
    /// <summary>
    /// From 0 to 5, even values are word stimuli and odd values are colour stimuli. Values 6 to 8
    /// are all colour stimuli. From 9 on are the touch test's categories, where the cue and the
    /// stimulus name the same kind.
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
        ColorNeutralAlcohol = 8,
        // Other names the results code uses for the values above.
        NeutralWord = WordNeutral,
        NeutralColor = ColorNeutral,
        CongruentWord = WordCongruent,
        CongruentColor = ColorCongruent,
        IncongruentWord = WordIncongruent,
        IncongruentColor = ColorIncongruent,
        FatigueNeutral = ColorNeutralFatigue,
        DrugNeutral = ColorNeutralDrug,
        AlcoholNeutral = ColorNeutralAlcohol,
        WordWordNeutralCongruent = 9,
        WordWordSemi = 10,
        WordWordIncongruent = 11,
        ColorColorNeutralCongruent = 12,
        ColorColorSemi = 13,
        ColorColorIncongruent = 14,
        DrugDrugNeutralCongruent = 15,
        DrugDrugSemi = 16,
        DrinkingSemi = 17
    }
}
