using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.EntityModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Ixvabex.Common.Libraries.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Should match the isTest & Is_Test tests (balance not assessments)
        /// </summary> 
        public static bool IsBalance(this Tests testType) => testType > 0 && testType < Tests.SimpleReactionMotion ||
                                                             testType >= Tests.VornaBalanceReactionTime && testType <= Tests.VornaBalanceDualTask;

        public static bool IsNotTest(this Tests testType) => testType == Tests.None;
        public static bool IsReaction(this Tests testType) => testType  == Tests.SimpleReactionMotion  ||
                                                              testType  == Tests.ReactionTime2;

        public static bool IsOcular(this Tests testType) => testType == Tests.OcularSaccades ||
                                                            testType == Tests.OcularSmoothPursuit;

        public static bool IsImpulseControl(this Tests testType) => testType  == Tests.ImpulseControl ||
                                                                    testType  == Tests.ImpulseControl2;

        public static bool IsInspectionTime(this Tests testType) => testType  == Tests.InspectionTime ||
                                                                    testType  == Tests.InspectionTimeUpdated;

        public static bool IsMemory(this Tests testType) => testType  == Tests.Memory ||
                                                            testType  == Tests.MemoryUpdated;

        public static bool IsNumberCounting(this Tests testType) => testType  == Tests.NumberCounting15 ||
                                                                    testType  == Tests.NumberCounting20 ||
                                                                    testType  == Tests.NumberCounting24 ||
                                                                    testType  == Tests.NumberCountingForward ||
                                                                    testType  == Tests.NumberCountingBackward ||
                                                                    testType  == Tests.NumberCountingForward_New ||
                                                                    testType  == Tests.SkipCountingBy3s;

        public static bool IsMultipleObjectTracking(this Tests testType) => testType == Tests.MultipleObjectTracking;

        public static bool IsOrganizationSurvey(this Tests testType) => testType == Tests.OrganizationSurvey;

        public static bool IsNeuromotor(this Tests testType) => testType == Tests.NeuromotorTriangle ||
                                                                testType == Tests.NeuromotorSquare   ||
                                                                testType == Tests.NeuromotorCircle;

        public static bool IsCuedStroopMovement(this Tests testType) => testType == Tests.CuedStroop;
        public static bool IsCuedStroopTouch(this Tests testType) => testType == Tests.CuedStroopTouch;

        public static bool IsCobaltArmsExtended(this Tests testType) => testType == Tests.CobaltArmsExtended ||
                                                                        testType == Tests.CobaltArmsExtendedFoam ||
                                                                        testType == Tests.CobaltArmsExtendedNoGreen ||
                                                                        testType == Tests.CobaltArmsExtendedNoGreenFoam;
       
        public static bool IsCobaltHeadRotation(this Tests testType) => testType == Tests.CobaltHeadRotation || testType == Tests.CobaltHeadRotationFoam;

        public static bool IsFunctionalSquat(this Tests testType) => testType == Tests.ShoulderWidthSquat ||
                                                                     testType == Tests.SingleLegSquatLeft  ||
                                                                     testType == Tests.SingleLegSquatRight;

        public static bool IsSitToStand(this Tests testType) => testType == Tests.SitToStand;

        public static bool IsTimedUpAndGo(this Tests testType) => testType == Tests.TimedUpAndGo;

        public static bool IsTandemGait(this Tests testType) => testType == Tests.TandemGait;


        public static bool IsVOMS(this Tests testType) => testType == Tests.VOMSSymptoms ||
                                                          testType == Tests.VOMSSaccadesHorizontal ||
                                                          testType == Tests.VOMSSaccadesVertical ||
                                                          testType == Tests.VOMSSmoothPursuits ||
                                                          testType == Tests.VOMSConvergenceNearPoint ||
                                                          testType == Tests.VOMSVisualMotionSensitivityTest ||
                                                          testType == Tests.VOMSVORHorizontal ||
                                                          testType == Tests.VOMSVORVertical;

        /// <summary>
        /// Timed up and go and tandem gait are not part of this family.
        /// </summary>
        public static bool IsFunctionalTest(this Tests testType) => testType.IsFunctionalSquat()   ||
                                                                    testType.IsSitToStand()        ||
                                                                    testType.IsCobaltArmsExtended()||
                                                                    testType.IsCobaltHeadRotation();

        /// <summary>
        /// Cobalt arms-extended and head-rotation types are already covered by IsFunctionalTest;
        /// listing them again does not change the result.
        /// </summary>
        public static bool IsXyzDataTest(this Tests testType) => testType.IsBalance()            ||
                                                                testType.IsReaction()            ||
                                                                testType.IsImpulseControl()      ||
                                                                testType.IsFunctionalTest()      ||
                                                                testType.IsCobaltArmsExtended()  ||
                                                                testType.IsCobaltHeadRotation();                                                                    

        /// <summary>
        /// Returns the number of milliseconds between two dates (if any days, hours, minutes, or seconds exist)
        /// </summary> 
        /// <param name="endDate">The date we are checking later than the starting date</param>
        /// <param name="startDate">The date we are calculating the difference of</param>
        /// <returns>Number of milliseconds as a Double</returns>
        public static double GetMsSince(this DateTime endDate, DateTime startDate)
        {
            // Negative when startDate is after endDate; both dates are subtracted as given, with
            // no conversion between local and UTC kinds.
            var diff = (endDate - startDate).TotalMilliseconds;
            return diff;
        }

        /// <summary>
        /// Gets age from birthdate, only works for DateTime (does not support DateTimeOffset)
        /// </summary> 
        public static int GetAgeInYears(this DateTime birthDate)
        {
            // Uses the local calendar date with no time part, so a birthDate that carries a time
            // of day on today's date counts as later than today and lowers the age by one.
            DateTime now = DateTime.Today;
            int age = now.Year - birthDate.Year;
            // Subtracting a year when the birthday has not yet come this year; e.g. born
            // 2000-06-15, today 2024-03-01: 24 - 1 = 23. A 29 February birth date counts as
            // turning a year older on 28 February in non-leap years, since AddYears clamps to the
            // 28th.
            if (birthDate > now.AddYears(-age)) age--;
            return age;
        }

        /// <summary>
        /// Extension to know if current currentDemand is in the past and not taken
        /// </summary>
        /// <param name="currentDemand">Instance of ProfileTestDemand</param>
        public static bool IsMissed(this ProfileTestDemand currentDemand)
        {
            var dateTimeNow = DateTimeOffset.UtcNow;

            // The pattern is false for a null demand or one with no DemandEndDate, so those never
            // count as missed; an end date equal to now counts as missed, not scheduled.
            return currentDemand is {
                    DemandEndDate : { } demandEndDate 
         } && demandEndDate <= dateTimeNow &&
                       (currentDemand.DemandStatusId == 1 || currentDemand.DemandStatusId == 3);
        }


        /// <summary>
        /// Extension to know if current currentDemand have been taken
        /// </summary>
        /// <param name="currentDemand">Instance of ProfileTestDemand</param>
        public static bool IsPassedOrDismissed(this ProfileTestDemand currentDemand) => currentDemand is {
            // Only statuses 2 and 5 match; a null demand gives false.
            DemandStatusId: 2
        } or { DemandStatusId: 5 };


        /// <summary>
        /// Extension to know if current currentDemand is due in the future and not fulfilled
        /// </summary>
        /// <param name="currentDemand">Instance of ProfileTestDemand</param>
        public static bool IsScheduled(this ProfileTestDemand currentDemand) {
            var dateTimeNow = DateTimeOffset.UtcNow;
            
                // Uses a strict greater-than so a demand can never be both scheduled and missed at
                // the same instant; statuses 1 and 3 are the ones shared with IsMissed.
                return currentDemand is {
                    DemandEndDate : { } demandEndDate 
                } && demandEndDate > dateTimeNow &&
                (currentDemand.DemandStatusId == 1 || currentDemand.DemandStatusId == 3);
        }

        /// <summary>
        /// Extension to know if we have at least one test with a specific measure id
        /// </summary>
        /// <param name="listOfTests">List of ProfileTest</param>
        /// <param name="regulationMeasureId">The Regulation Measure Id to assert</param>
        public static bool HasTestWithMeasureId(this IEnumerable<ProfileTest> listOfTests, int regulationMeasureId)
        {
           // A null sequence counts as having no matching test; a null Results on any test is not
           // guarded.
           if (listOfTests == null) return false;

            return listOfTests.Any(i => i.Results.Any(x => x.RegulationMeasureId == regulationMeasureId));
        }
        /// <summary>
        /// Gets the description attribute for an enum
        /// </summary>
        /// <returns> Description if present, otherwise the name</returns>
        public static string DescriptionAttr<T>(this T source)
        {
            // Assumes source is a named enum member; a value that matches no field, such as a
            // combination of flags, gives a null fieldInfo.
            FieldInfo fieldInfo = source.GetType().GetField(source.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first DescriptionAttribute is used; without one the member name is
            // returned.
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : source.ToString();
        }


        /// <summary>
        /// This extension method is useful for getting a sublist of a list using start index and end index
        /// </summary>
        public static List<T> SubList<T>(this List<T> list, int startIndex, int endIndex)
        {
            var newList = new List<T>();
            // Both bounds are inclusive, so SubList(list, 2, 4) returns three items; an endIndex
            // below startIndex gives an empty list, and an index outside the list throws.
            for (var i = startIndex; i <= endIndex; ++i)
            {
                newList.Add(list[i]);
            }
            return newList;
        }

        /// <summary>
        /// Gets the item at the index, or the default value when the index is out of range
        /// </summary>
        public static T? GetValueOrDefault<T>(this List<T> list, int index)
        {
            if (index < 0) return default;

            // Any index at or past Count gives the default of T, so for a reference type a stored
            // null and an out-of-range index cannot be told apart.
            return index >= list.Count ? default : list[index];
        }

        /// <summary>
        /// Gets the item at the index, or the default value when the index is out of range
        /// </summary>
        public static T? GetValueOrNull<T>(this List<T> list, int index) where T : struct
        {
            // Returns null whenever the index is out of range, so a missing item can be told
            // apart from a stored value such as 0.
            if (index < 0) return null;
            
            return index >= list.Count ? (T?)null : list[index];
        }

        /// <summary>
        /// Adds the item produced by the factory, ignoring any exception it throws
        /// </summary>
        public static List<T> TryAdd<T>(this List<T> list, Func<T> item)
        {
            // Any exception from the factory is swallowed and nothing is added, so the list keeps
            // its previous length; the same list is returned to allow chaining.
            try
            {
                list.Add(item());
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        /// Extension to append items to list
        /// </summary>
        public static IEnumerable<T> AppendRange<T>(this IEnumerable<T> collection, IEnumerable<T> items)
        {
            // A List<T> is changed in place and the same instance is returned; any other sequence
            // is left as it is and a new lazy sequence is returned, so callers must use the return
            // value.
            if (collection is List<T> list)
            {
                list.AddRange(items);
                return list;
            }


            foreach (var item in items)
            {
                // Each Append wraps the previous sequence, so items are only read when the result
                // is enumerated, and very long item lists build a deep chain of wrappers.
                collection = collection.Append(item);
            }

            return collection;
        }
    }
}
