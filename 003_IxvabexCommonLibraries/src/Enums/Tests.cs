/*
 * Lists every test as one int-backed enum, most members carrying a System.ComponentModel
 * Description label for display. The numbers are stored identifiers, not an order. They jump
 * around within a family, so a comparison or range on the value groups tests only where their
 * numbers happen to be consecutive. The later part of the list gives extra names to earlier
 * values. The last block adds unlabelled members from 106 upward.
 */
using System.ComponentModel;

namespace Ixvabex.Common.Libraries.Enums
{
    /// <summary>
    /// Several names share one value. Because of this, Enum.GetValues returns repeated entries. A
    /// switch also cannot list two names of one value as separate cases, since the compiler sees
    /// duplicate case labels.
    /// </summary>
    public enum Tests
    {
        /// <summary>
        /// None is 0, the value of any unset Tests field. It has no Description, and Unknown below
        /// is a second name for it.
        /// </summary>
        None = 0,
        /// <summary>
        /// Label suffixes follow the name parts: EC for EyesClosed, EO for EyesOpen, F for Foam,
        /// and L or R for Left or Right. A new stance variant can follow the same scheme.
        /// </summary>
        [Description("Feet Together (EC)")]FeetTogetherEyesClosed = 7,
        [Description("Feet Together (EC/F)")]FeetTogetherEyesClosedFoam = 19,
        [Description("Feet Together (EO)")]FeetTogetherEyesOpen = 16,
        [Description("Feet Together (EO/F)")]FeetTogetherEyesOpenFoam = 18,
        [Description("Semi-Tandem (EC)")]SemiTandemEyesClosed = 24,
        [Description("Semi-Tandem (EC/F)")]SemiTandemEyesClosedFoam = 27,
        [Description("Semi-Tandem (EC/F/L)")]SemiTandemEyesClosedFoamLeft = 31,
        [Description("Semi-Tandem (EC/F/R)")]SemiTandemEyesClosedFoamRight = 35,
        [Description("Semi-Tandem (EC/L)")]SemiTandemEyesClosedLeft = 29,
        [Description("Semi-Tandem (EC/R)")]SemiTandemEyesClosedRight = 33,
        [Description("Semi-Tandem (EO)")]SemiTandemEyesOpen = 23,
        [Description("Semi-Tandem (EO/F)")]SemiTandemEyesOpenFoam = 25,
        [Description("Semi-Tandem (EO/F/L)")]SemiTandemEyesOpenFoamLeft = 30,
        [Description("Semi-Tandem (EO/F/R)")]SemiTandemEyesOpenFoamRight = 34,
        [Description("Semi-Tandem (EO/L)")]SemiTandemEyesOpenLeft = 28,
        [Description("Semi-Tandem (EO/R)")]SemiTandemEyesOpenRight = 32,
        [Description("Shoulder Width (EC)")]ShoulderWidthEyesClosed = 13,
        [Description("Shoulder Width (EC/F)")]ShoulderWidthEyesClosedFoam = 15,
        [Description("Shoulder Width (EO)")]ShoulderWidthEyesOpen = 12,
        [Description("Shoulder Width (EO/F)")]ShoulderWidthEyesOpenFoam = 14,
        [Description("Single Leg (EC)")]SingleLegEyesClosed = 50,
        [Description("Single Leg (EC/F)")]SingleLegEyesClosedFoam = 52,
        [Description("Single Leg (EC/F/L)")]SingleLegEyesClosedFoamLeft = 57,
        [Description("Single Leg (EC/F/R)")]SingleLegEyesClosedFoamRight = 58,
        /// <summary>
        /// The eyes-closed single-leg side tests use the low numbers 1 and 10, apart from the rest
        /// of their family at 49 to 58. TandemEyesClosedLeft and TandemEyesClosedRight, at 11 and
        /// 2, likewise sit apart from the other tandem tests at 37 to 48.
        /// </summary>
        [Description("Single Leg (EC/L)")]SingleLegEyesClosedLeft = 1,
        [Description("Single Leg (EC/R)")]SingleLegEyesClosedRight = 10,
        [Description("Single Leg (EO)")]SingleLegEyesOpen = 49,
        [Description("Single Leg (EO/F)")]SingleLegEyesOpenFoam = 51,
        [Description("Single Leg (EO/F/L)")]SingleLegEyesOpenFoamLeft = 54,
        [Description("Single Leg (EO/F/R)")]SingleLegEyesOpenFoamRight = 56,
        [Description("Single Leg (EO/L)")]SingleLegEyesOpenLeft = 53,
        [Description("Single Leg (EO/R)")]SingleLegEyesOpenRight = 55,
        [Description("Tandem (EC)")]TandemEyesClosed = 38,
        [Description("Tandem (EC/F)")]TandemEyesClosedFoam = 40,
        [Description("Tandem (EC/F/L)")]TandemEyesClosedFoamLeft = 45,
        [Description("Tandem (EC/F/R)")]TandemEyesClosedFoamRight = 48,
        [Description("Tandem (EC/L)")]TandemEyesClosedLeft = 11,
        [Description("Tandem (EC/R)")]TandemEyesClosedRight = 2,
        [Description("Tandem (EO)")]TandemEyesOpen = 37,
        [Description("Tandem (EO/F)")]TandemEyesOpenFoam = 39,
        [Description("Tandem (EO/F/L)")]TandemEyesOpenFoamLeft = 43,
        [Description("Tandem (EO/F/R)")]TandemEyesOpenFoamRight = 47,
        [Description("Tandem (EO/L)")]TandemEyesOpenLeft = 41,
        [Description("Tandem (EO/R)")]TandemEyesOpenRight = 46,
        /// <summary>
        /// Some labels differ from their names. SimpleReactionMotion shows as Reaction Time,
        /// CobaltArmsExtended as Visual Motion Sensitivity, CobaltHeadRotation as Active Head
        /// Rotation and SitToStand as CDC 30-Second Chair Stand. To find a test, search the labels
        /// as well as the names.
        /// </summary>
        [Description("Reaction Time")]SimpleReactionMotion = 59,
        [Description("Saccades")]OcularSaccades = 60,
        [Description("Smooth Pursuit")]OcularSmoothPursuit = 61,
        [Description("Impulse Control")]ImpulseControl = 62,
        [Description("Inspection Time")]InspectionTime = 63,
        [Description("Memory")]Memory = 64,
        [Description("Multiple Object Tracking")]MultipleObjectTracking = 65,
        [Description("Single Leg Squat (L)")]SingleLegSquatLeft = 66,
        [Description("Single Leg Squat (R)")]SingleLegSquatRight = 67,
        [Description("Shoulder Width Squat")]ShoulderWidthSquat = 68,
        [Description("Neuromotor Triangle")]NeuromotorTriangle = 69,
        [Description("Neuromotor Square")]NeuromotorSquare = 70,
        [Description("Neuromotor Circle")]NeuromotorCircle = 71,
        [Description("Number Counting 15")]NumberCounting15 = 72,
        [Description("Organization Survey")]OrganizationSurvey = 73,
        [Description("Number Counting 20")]NumberCounting20 = 74,
        [Description("Number Counting 24")]NumberCounting24 = 75,
        [Description("Cued Stroop")]CuedStroop = 76,
        [Description("Cued Stroop Touch")]CuedStroopTouch = 77,
        [Description("Visual Motion Sensitivity")]CobaltArmsExtended = 78,
        [Description("CDC 30-Second Chair Stand")]SitToStand = 79,
        [Description("Visual Motion Sensitivity (Foam)")]CobaltArmsExtendedFoam = 80,
        [Description("Active Head Rotation")]CobaltHeadRotation = 81,
        [Description("Active Head Rotation (Foam)")]CobaltHeadRotationFoam = 82,
        [Description("Timed Up And Go")]TimedUpAndGo = 83,
        [Description("Tandem Gait")]TandemGait = 84,
        /// <summary>
        /// MemoryUpdated (85) and InspectionTimeUpdated (86) are separate values. Memory (64) and
        /// InspectionTime (63) stay defined beside them.
        /// </summary>
        [Description("Memory (New Algorithm)")]MemoryUpdated = 85,
        [Description("Inspection Time (New Algorithm)")]InspectionTimeUpdated = 86,
        [Description("Tandem (EC/HT)")]TandemEyesClosedHeadTurn = 87,
        [Description("Feet Together (EO/Flexion)")]FeetTogetherEyesOpenFlexion = 88,
        [Description("Feet Together (EO/Extension)")]FeetTogetherEyesOpenExtension = 89,
        [Description("Feet Together (EO/Right Lateral Flexion)")]FeetTogetherEyesOpenRightLateralFlexion = 90,
        [Description("Feet Together (EO/Left Lateral Flexion)")]FeetTogetherEyesOpenLeftLateralFlexion = 91,
        [Description("Feet Together (EO/Right Rotation)")]FeetTogetherEyesOpenRightRotation = 92,
        [Description("Feet Together (EO/Left Rotation)")]FeetTogetherEyesOpenLeftRotation = 93,
        [Description("VOMS Symptoms")]VOMSSymptoms = 94,
        [Description("VOMS Smooth Pursuits")]VOMSSmoothPursuits = 95,
        [Description("VOMS Saccades - Horizontal")]VOMSSaccadesHorizontal = 96,
        [Description("VOMS Saccades - Vertical")]VOMSSaccadesVertical = 97,
        [Description("VOMS Convergence (Near Point)")]VOMSConvergenceNearPoint = 98,
        [Description("VOMS VOR - Horizontal")]VOMSVORHorizontal = 99,
        [Description("VOMS VOR - Vertical")]VOMSVORVertical = 100,
        [Description("VOMS Visual Motion Sensitivity")]VOMSVisualMotionSensitivityTest = 101,
        [Description("Visual Motion Sensitivity 2")]CobaltArmsExtendedNoGreen = 102,
        [Description("Visual Motion Sensitivity 2 (Foam)")]CobaltArmsExtendedNoGreenFoam = 103,
        /// <summary>
        /// ReactionTime2 (104) and ImpulseControl2 (105) are the highest labelled numbers.
        /// Numbering resumes at 106 in the unlabelled block.
        /// </summary>
        [Description("Reaction Time 2")]ReactionTime2 = 104,
        [Description("Impulse Control 2")]ImpulseControl2 = 105,
        /// <summary>
        /// Other names callers use for the tests above. Each keeps its twin's label, so
        /// DescriptionAttr gives the same text whichever name ToString picks.
        /// </summary>
        Unknown = None,
        [Description("Reaction Time")]Reaction = SimpleReactionMotion,
        /// <summary>
        /// ReactionTime is 59, the first reaction test, even though its name resembles
        /// ReactionTime2. The value 104 is reached through ReactionTime2, ReactionTimeV2 or
        /// Reaction_New.
        /// </summary>
        [Description("Reaction Time")]ReactionTime = SimpleReactionMotion,
        [Description("Reaction Time 2")]ReactionTimeV2 = ReactionTime2,
        [Description("Reaction Time 2")]Reaction_New = ReactionTime2,
        [Description("Impulse Control 2")]ImpulseControlV2 = ImpulseControl2,
        [Description("Impulse Control 2")]ImpulseControl_New = ImpulseControl2,
        [Description("Inspection Time (New Algorithm)")]InspectionTime_New = InspectionTimeUpdated,
        /// <summary>
        /// InspectionTest names the new-algorithm value 86, not InspectionTime at 63. Enum.Parse of
        /// "InspectionTest" therefore yields the same value as InspectionTimeUpdated.
        /// </summary>
        [Description("Inspection Time (New Algorithm)")]InspectionTest = InspectionTimeUpdated,
        /// <summary>
        /// Memory_Old is 64 and Memory_New is 85, the same pair as Memory and MemoryUpdated.
        /// </summary>
        [Description("Memory")]Memory_Old = Memory,
        [Description("Memory (New Algorithm)")]Memory_New = MemoryUpdated,
        /// <summary>
        /// NumberCounting maps to the 15 variant, value 72, not to the 20 or 24 variants at 74 and
        /// 75.
        /// </summary>
        [Description("Number Counting 15")]NumberCounting = NumberCounting15,
        [Description("Cued Stroop")]CuedStroopMovement = CuedStroop,
        /// <summary>
        /// FunctionalSitToStandV1 is another name for SitToStand (79), not a separate test.
        /// FiveTimesSitToStand below has a number of its own.
        /// </summary>
        [Description("CDC 30-Second Chair Stand")]FunctionalSitToStandV1 = SitToStand,
        /// <summary>
        /// Tests that callers name but that have no number above; they take the next free numbers.
        /// </summary>
        Balance = 106,
        /// <summary>
        /// From here to the end no member has a Description attribute. A lookup of that attribute
        /// finds nothing for these values.
        /// </summary>
        BalanceBeamV1 = 107,
        Cobalt4c = 108,
        CobaltArmsExtendedPoor = 109,
        Corsi = 110,
        CraniocervicalFlexionTest = 111,
        FingerFlex = 112,
        FiveTimesSitToStand = 113,
        FourStageBalance = 114,
        FunctionalHopsV1 = 115,
        /// <summary>
        /// 116 is left unused between FunctionalHopsV1 and FunctionalSquatPreTx. 121 is likewise
        /// unused between HeelToToeTandem and InspectionTimeLeftRight.
        /// </summary>
        FunctionalSquatPreTx = 117,
        FunctionalSquatPostTx = 118,
        GroupInteraction = 119,
        HeelToToeTandem = 120,
        InspectionTimeLeftRight = 122,
        InspectionTimeMasked = 123,
        IntelligentWalking = 124,
        K30Reaction = 125,
        MarkTrailsB = 126,
        MotorMemory = 127,
        NBack = 128,
        NumberCountingForward = 129,
        NumberCountingBackward = 130,
        /// <summary>
        /// BackwardNumberCounting is a second name for 130. Like its twin, it has no label.
        /// </summary>
        BackwardNumberCounting = NumberCountingBackward,
        NumberCountingForward_New = 131,
        Organization = 132,
        OrganizationSurvey1 = 133,
        ShapeDisplayV1 = 134,
        ShapeMemory = 135,
        SkipCountingBy3s = 136,
        Symptoms = 137,
        SynaptoSetup = 138,
        Updrs = 139,
        VOMS = 140,
        VOMSHorizontal = 141,
        VocalMotorTesting = 142,
        /// <summary>
        /// IsBalance counts every number from VornaBalanceReactionTime to VornaBalanceDualTask.
        /// </summary>
        VornaBalanceReactionTime = 143,
        /// <summary>
        /// At 144, this is the highest value in the enum. The next unused number above it is 145.
        /// </summary>
        VornaBalanceDualTask = 144
    }
}
