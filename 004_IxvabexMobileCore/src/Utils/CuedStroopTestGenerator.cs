/*
 * Builds ordered lists of Stroop-style stimuli, where each stimulus pairs a cue, a displayed word,
 * an ink color and the expected color answer. The public touch methods fix a sequence of stimulus
 * types: 30 for a numbered set and 4 for the practice set. They pass that sequence to the private
 * GenerateCuedStroopSet overload that takes a list. That overload walks the sequence in order and
 * swaps each type for one entry picked at random from the static _touchStimulusDictionary. Only
 * the order of types is fixed; the concrete word and color at each position change from call to
 * call. The dictionary is built once, when the class is first used, and its lists are shared by
 * every call.
 */
using System;
using System.Collections.Generic;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Mobile.Core.Utils
{
    /// <summary>
    /// Holds no instance state. The only shared state is the static stimulus table, which the
    /// methods here read but never write.
    /// </summary>
    public static class CuedStroopTestGenerator
    {
        public static List<CuedStroopStimulus> GenerateCuedStroopSet(int setNumber)
        {
            return new List<CuedStroopStimulus>();
        }

        /// <summary>
        /// Returns a 30-stimulus touch set whose type order depends on setNumber. Set 2 has its own
        /// order. Sets 1, 3 and any other number, including zero or negative values, share one
        /// identical order. Both orders hold five of each of the six word and color type variants.
        /// So every set has the same mix of types and differs only in sequence and in the random
        /// pick made at each position.
        /// </summary>
        public static List<CuedStroopStimulus> GenerateTouchCuedStroopSet(int setNumber)
        {
            // Assigned in every branch of the switch, including default, so the compiler accepts
            // its use after the switch without an initial value.
            List<CuedStroopSimulusType> listOfTypes;
            // No range check happens before the switch. Any int is accepted and routed to one of
            // the two fixed orders.
            switch (setNumber)
            {
                // Thirty entries in two runs of fifteen. Counted case by case, this order has five
                // each of ColorColorIncongruent, ColorColorSemi, ColorColorNeutralCongruent,
                // WordWordIncongruent, WordWordSemi and WordWordNeutralCongruent. Replacing any
                // single entry shifts that five-per-type balance.
                case 1:
                    listOfTypes = new List<CuedStroopSimulusType>
                    {
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,

                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorIncongruent,
                    };
                    // Leaves the switch holding only the type order. No stimulus is drawn until
                    // the call after the switch.
                    break;
                // The only order that differs from the others. It still has 30 entries with five
                // of each type, but they are arranged differently; for example, it starts with
                // WordWordIncongruent instead of ColorColorIncongruent.
                case 2:
                    listOfTypes = new List<CuedStroopSimulusType>
                    {
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                    };
                    break;

                // Same 30 types in the same order as case 1, so sets 1 and 3 differ only in the
                // random picks made per position.
                case 3:
                    listOfTypes = new List<CuedStroopSimulusType>
                    {
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,

                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorIncongruent,
                    };
                    break;
                // Catches every setNumber other than 1, 2 and 3, such as 0 or 4, and reuses the
                // case 1 order. An out-of-range number therefore still yields a full 30-item set
                // rather than an error.
                default:
                    listOfTypes = new List<CuedStroopSimulusType>
                    {
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,

                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.ColorColorIncongruent,
                        CuedStroopSimulusType.WordWordIncongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorNeutralCongruent,
                        CuedStroopSimulusType.ColorColorSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.WordWordSemi,
                        CuedStroopSimulusType.ColorColorIncongruent,
                    };
                    break;
            }

            // Overload resolution picks the private method that takes a List of types, not the
            // public one that takes an int, because listOfTypes is a list. The result has one
            // stimulus per entry, 30 here, in the same order as the types.
            return GenerateCuedStroopSet(listOfTypes);
        }

        /// <summary>
        /// Returns a four-item set with a fixed type order, drawn the same way as the numbered
        /// sets. It takes no set number, so every call uses the same four types and only the random
        /// picks vary.
        /// </summary>
        public static List<CuedStroopStimulus> GenerateTouchCuedStroopPracticeSet()
        {
            // One each of ColorColorIncongruent, ColorColorNeutralCongruent, WordWordSemi and
            // ColorColorSemi. Three of the four are color-cued, so the answer comes from the ink
            // for every position except the third.
            var listOfTypes = new List<CuedStroopSimulusType>
                {
                    CuedStroopSimulusType.ColorColorIncongruent,
                    CuedStroopSimulusType.ColorColorNeutralCongruent,
                    CuedStroopSimulusType.WordWordSemi,
                    CuedStroopSimulusType.ColorColorSemi,
                };

            // Yields four stimuli. Each position is drawn independently, so repeated calls can
            // differ in words and colors but never in type order.
            return GenerateCuedStroopSet(listOfTypes);
        }

        /// <summary>
        /// Maps each stimulus type to the candidate stimuli that can stand for it. Every list here
        /// has four entries except DrugDrugSemi, which has nine. The collection initializer adds
        /// keys through Dictionary.Add, so a repeated key would throw while the type initializer
        /// runs and leave the whole class unusable. The lists are mutable objects shared by every
        /// call, so any change made to them would carry into every later set.
        /// </summary>
        private static Dictionary<CuedStroopSimulusType, List<CuedStroopStimulus>> _touchStimulusDictionary = new Dictionary<CuedStroopSimulusType, List<CuedStroopStimulus>>
        {
            {
                CuedStroopSimulusType.WordWordNeutralCongruent,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // In each word-cued entry in this table, ColorAnswer is the color that
                        // Word names. Here the ink is White, so the word is the only color
                        // information shown; for example, Word RED gives ColorAnswer Red.
                        StimulusType = CuedStroopSimulusType.WordWordNeutralCongruent,
                        Cue = "WORD",
                        Word = "RED",
                        Color = CuedStroopColor.White,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordNeutralCongruent,
                        Cue = "WORD",
                        Word = "BLUE",
                        Color = CuedStroopColor.White,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordNeutralCongruent,
                        Cue = "WORD",
                        Word = "GREEN",
                        Color = CuedStroopColor.White,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordNeutralCongruent,
                        Cue = "WORD",
                        Word = "YELLOW",
                        Color = CuedStroopColor.White,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.ColorColorNeutralCongruent,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Color-cued entries whose Word is not a color name. ColorAnswer equals
                        // Color in each one, so KEY shown in Red expects Red.
                        StimulusType = CuedStroopSimulusType.ColorColorNeutralCongruent,
                        Cue = "COLOR",
                        Word = "KEY",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorNeutralCongruent,
                        Cue = "COLOR",
                        Word = "BOX",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorNeutralCongruent,
                        Cue = "COLOR",
                        Word = "CARD",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorNeutralCongruent,
                        Cue = "COLOR",
                        Word = "DOG",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.WordWordIncongruent,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Word-cued, so ColorAnswer follows Word. In all four entries Word and
                        // Color name the same color, for example GREEN in Green, so the answer
                        // also matches the ink.
                        StimulusType = CuedStroopSimulusType.WordWordIncongruent,
                        Cue = "WORD",
                        Word = "RED",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordIncongruent,
                        Cue = "WORD",
                        Word = "BLUE",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordIncongruent,
                        Cue = "WORD",
                        Word = "GREEN",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordIncongruent,
                        Cue = "WORD",
                        Word = "YELLOW",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.ColorColorIncongruent,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Color-cued, so ColorAnswer follows Color. In all four entries Word and
                        // Color name the same color; for example, YELLOW in Yellow expects Yellow.
                        StimulusType = CuedStroopSimulusType.ColorColorIncongruent,
                        Cue = "COLOR",
                        Word = "RED",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorIncongruent,
                        Cue = "COLOR",
                        Word = "BLUE",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorIncongruent,
                        Cue = "COLOR",
                        Word = "GREEN",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorIncongruent,
                        Cue = "COLOR",
                        Word = "YELLOW",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.WordWordSemi,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Word-cued, with Word and Color differing in every entry, so the answer
                        // comes from the word and not the ink. For example, RED in Green expects
                        // Red, and YELLOW in Red expects Yellow.
                        StimulusType = CuedStroopSimulusType.WordWordSemi,
                        Cue = "WORD",
                        Word = "RED",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordSemi,
                        Cue = "WORD",
                        Word = "BLUE",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordSemi,
                        Cue = "WORD",
                        Word = "GREEN",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.WordWordSemi,
                        Cue = "WORD",
                        Word = "YELLOW",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.ColorColorSemi,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Color-cued, with Word and Color differing in every entry, so the answer
                        // is the ink and not the word. For example, BLUE in Red expects Red, and
                        // RED in Green expects Green.
                        StimulusType = CuedStroopSimulusType.ColorColorSemi,
                        Cue = "COLOR",
                        Word = "BLUE",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorSemi,
                        Cue = "COLOR",
                        Word = "GREEN",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorSemi,
                        Cue = "COLOR",
                        Word = "RED",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.ColorColorSemi,
                        Cue = "COLOR",
                        Word = "YELLOW",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                }
            },
            {
                CuedStroopSimulusType.DrugDrugNeutralCongruent,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Color-cued entries with non-color words. ColorAnswer equals Color, so
                        // SLEEP in Red expects Red.
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "SLEEP",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "BED",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "PILLOW",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "NAP",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.DrugDrugSemi,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        // Nine color-cued entries, the only list longer than four, so inks repeat:
                        // Green appears three times, and Red, Blue and Yellow twice each.
                        // ColorAnswer equals Color throughout, and a uniform pick lands on a Green
                        // item with probability three in nine.
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "POT",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "BUD",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "SMOKE",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "WEED",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "CRACK",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "ROCK",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "COOK",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "BAGS",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugSemi,
                        Cue = "COLOR",
                        Word = "POWDER",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
            {
                CuedStroopSimulusType.DrinkingSemi,
                new List<CuedStroopStimulus>
                {
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "BEER",
                        Color = CuedStroopColor.Red,
                        ColorAnswer = CuedStroopColor.Red,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "COCKTAIL",
                        Color = CuedStroopColor.Blue,
                        ColorAnswer = CuedStroopColor.Blue,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "DRINK",
                        Color = CuedStroopColor.Green,
                        ColorAnswer = CuedStroopColor.Green,
                    },
                    new CuedStroopStimulus
                    {
                        StimulusType = CuedStroopSimulusType.DrugDrugNeutralCongruent,
                        Cue = "COLOR",
                        Word = "DRINK",
                        Color = CuedStroopColor.Yellow,
                        ColorAnswer = CuedStroopColor.Yellow,
                    },
                }
            },
        };

        /// <summary>
        /// Turns a type sequence into a stimulus list of the same length and order. For each type
        /// it looks up the candidates in _touchStimulusDictionary and picks one uniformly at
        /// random. Picks are independent, so the same stimulus can appear at two positions, even
        /// adjacent ones. An empty listOfTypes returns an empty list, and a null one throws when
        /// the foreach starts.
        /// </summary>
        private static List<CuedStroopStimulus> GenerateCuedStroopSet(List<CuedStroopSimulusType> listOfTypes)
        {
            // Filled in the same order as listOfTypes, so the position of each type carries
            // through to the result.
            var returnList = new List<CuedStroopStimulus>();
            // A fresh Random per call. All picks within one call come from this single generator.
            var rnd = new Random();

            foreach (var type in listOfTypes)
            {
                // The indexer throws KeyNotFoundException for a type with no key in the table,
                // which aborts the whole set. Any type placed in a sequence needs a matching key
                // here.
                var localList = _touchStimulusDictionary[type];
                // Next(n) returns 0 through n minus 1, so the index is 0 to 3 for a four-item list
                // and 0 to 8 for DrugDrugSemi. An empty candidate list would give index 0, and the
                // indexer on the next line would then throw.
                var index = rnd.Next(localList.Count);
                // Appends exactly one stimulus per type, keeping the output length equal to the
                // input length: 30 for a numbered set and 4 for practice.
                returnList.Add(localList[index]);
            }

            // A new list on each call, so callers can reorder or trim it without changing the
            // lists stored in the table.
            return returnList;
        }
    }
}
