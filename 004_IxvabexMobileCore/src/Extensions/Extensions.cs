/*
 * Gathers stateless helpers for the mobile core: sequence and string utilities, US business-day
 * arithmetic over a computed holiday list, and time conversions between UTC, device-local and US
 * Central time. It also holds status checks on demands, accounts and session types, and
 * field-by-field mappings between entities and models. The date helpers chain AddDays to IsHoliday
 * to GetHolidays to AdjustForWeekendHoliday, and rebuild the holiday set on every check. The only
 * shared state is the static Random used by Shuffle.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Utils;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using TimeZoneConverter;
using BaselineSessionTypes = Ixvabex.Mobile.Core.Entities.BaselineSessionTypes;

namespace Ixvabex.Mobile.Core.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Looks for target as a contiguous run. A window of the last targetArray.Length parent
        /// elements is compared after each addition, and its oldest element is dropped on a
        /// mismatch. For parent 1,2,3,4 and target 2,3, the windows are [1,2] and then [2,3], which
        /// matches. An empty target never matches, because the window always holds at least one
        /// element when it is compared.
        /// </summary>
        public static bool ContainsSubsequence<T>(this IEnumerable<T> parent, IEnumerable<T> target)
        {
            var targetArray = target.ToArray();

            var queued = new LinkedList<T>();

            foreach (var element in parent)
            {
                queued.AddLast(element);

                if (queued.Count == targetArray.Length)
                {
                    if (queued.SequenceEqual(targetArray))
                    {
                        return true;
                    }

                    queued.RemoveFirst();
                }
            }

            return false;
        }

        public static string Truncate(this string value, int maxLength)
        {
            // Null stays null. A string no longer than maxLength comes back whole.
            return value?.Substring(0, Math.Min(value.Length, maxLength));
        }

        /// <summary>
        /// Shuffles the list in place with a Fisher–Yates pass from the end. Each position n,
        /// working down to 1, swaps with a random index from 0 to n, so every ordering is equally
        /// likely given the generator.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                var k = rng.Next(n + 1);

                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static bool IsAssessment(this BaselineSessionTypes type)
        {
            return type == BaselineSessionTypes.NewProfileSession ||
                type == BaselineSessionTypes.ExistingProfileSession ||
                type == BaselineSessionTypes.GroupSession ||
                type == BaselineSessionTypes.FakeCodeAssessment;
        }

        /// <summary>
        /// Same check for a raw nullable type code; null is never an assessment.
        /// </summary>
        public static bool IsAssessment(this int? type)
        {
            if (type == null)
                return false;

            return type == 10 || type == 8 || type == 9 || type == 11;
        }

        /// <summary>
        /// Steps forward one calendar day at a time and counts a day only if it falls in an
        /// included category. Weekdays count when includeWorkdays is set, Saturday and Sunday count
        /// when includeWeekends is set, and holidays count only if includeHolidays is set. For
        /// example, from a Friday with days 1 and weekends excluded, the weekend is skipped and a
        /// non-holiday Monday is returned. Zero or negative days return the date unchanged.
        /// </summary>
        public static DateTime AddDays(this DateTime originalDate, int days, bool includeWorkdays = true, bool includeWeekends = true, bool includeHolidays = false)
        {
            var modifiedDate = originalDate;
            var remainingDays = days;

            while (remainingDays > 0)
            {
                // A single-argument call binds to the built-in DateTime.AddDays instance method,
                // because instance methods win over extensions, so this steps one day rather than
                // recursing.
                modifiedDate = modifiedDate.AddDays(1);

                if (includeWorkdays && modifiedDate.DayOfWeek >= DayOfWeek.Monday && modifiedDate.DayOfWeek <= DayOfWeek.Friday)
                {
                    if (includeHolidays || (!includeHolidays && !modifiedDate.IsHoliday()))
                        remainingDays--;
                }

                if (includeWeekends)
                {
                    if (modifiedDate.DayOfWeek == DayOfWeek.Saturday || modifiedDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (includeHolidays || (!includeHolidays && !modifiedDate.IsHoliday()))
                            remainingDays--;
                    }
                }
            }

            return modifiedDate;
        }

        /// <summary>
        /// Compares month and day only, against the set built for the date's own year.
        /// </summary>
        public static bool IsHoliday(this DateTime originalDate)
        {
            var holidays = GetHolidays(originalDate.Year);
            if (holidays.Any(d => d.Month == originalDate.Month && d.Day == originalDate.Day))
            {
                return true;
            }
            return false;
        }

        public static TimeSpan LocalTimeToUTCTime(this TimeSpan localTime)
        {
            // Treats the time of day as ticks on the second day of year 1 in local time, so that
            // converting to UTC stays above the minimum date. Only the UTC time of day is kept.
            var dateTime = new DateTime(localTime.Ticks).AddDays(1);
            var utc = dateTime.ToUniversalTime().TimeOfDay;
            return utc;
        }

        /// <summary>
        /// Places the UTC time of day on the second day of year 1, converts that to Central time
        /// and reads the ticks back. For 15:00 UTC the result is 09:00 on day 2, so a day is
        /// removed and 9 hours are returned. For 03:00 UTC the result falls back to 21:00 on day 1
        /// and is returned as 21 hours. Because the date lies in January, the standard offset
        /// applies.
        /// </summary>
        public static TimeSpan UTCTimeToCentralStandardTime(this TimeSpan utcTime)
        {
            var tstZone = TZConvert.GetTimeZoneInfo("Central Standard Time");
            var utcDateTime = new DateTime(utcTime.Ticks);
            utcDateTime = utcDateTime.AddDays(1);
            var cstDateTime = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, tstZone);

            if (cstDateTime.Date.DayOfYear > 1)
                cstDateTime = cstDateTime.AddDays(-1);

            return new TimeSpan(cstDateTime.Ticks); ;
        }

        /// <summary>
        /// A non-UTC value is relabelled as UTC without moving its clock time, since
        /// ConvertTimeFromUtc rejects Local kind. The input must therefore already hold UTC time.
        /// </summary>
        public static DateTime UTCTimeToCentralStandardTime(this DateTime utcTime)
        {
            var cstZone = TZConvert.GetTimeZoneInfo("Central Standard Time");
            if (utcTime.Kind != DateTimeKind.Utc)
                utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            var cstTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, cstZone);
            return cstTime;
        }

        /// <summary>
        /// The value is relabelled Unspecified so ConvertTimeToUtc reads its clock time as Central
        /// time. ConvertTimeToUtc throws when a Local or Utc kind is paired with a different source
        /// zone.
        /// </summary>
        public static DateTime CentralStandardTimeToUTCTime(this DateTime cstTime)
        {
            var cstZone = TZConvert.GetTimeZoneInfo("Central Standard Time");
            if (cstTime.Kind != DateTimeKind.Unspecified)
                cstTime = DateTime.SpecifyKind(cstTime, DateTimeKind.Unspecified);
            var utcTime = TimeZoneInfo.ConvertTimeToUtc(cstTime, cstZone);
            return utcTime;
        }

        /// <summary>
        /// Builds the observed dates of six US holidays for one year. Fixed-date holidays are moved
        /// off weekends. The Monday and Thursday rules always land on weekdays, so they are not
        /// adjusted.
        /// </summary>
        private static HashSet<DateTime> GetHolidays(int year)
        {
            HashSet<DateTime> holidays = new HashSet<DateTime>();

            // New Year's Day
            DateTime newYearsDay = AdjustForWeekendHoliday(new DateTime(year, 1, 1));
            holidays.Add(newYearsDay);

            // Memorial Day (last Monday in May)
            DateTime memorialDay = new DateTime(year, 5, 31);
            // Walks back from May 31 to the last Monday of the month.
            while (memorialDay.DayOfWeek != DayOfWeek.Monday)
            {
                memorialDay = memorialDay.AddDays(-1);
            }
            holidays.Add(memorialDay);

            // Independence Day
            DateTime independenceDay = AdjustForWeekendHoliday(new DateTime(year, 7, 4));
            holidays.Add(independenceDay);

            // Labor Day (first Monday in September)
            DateTime laborDay = new DateTime(year, 9, 1);
            // Walks forward from September 1 to the first Monday of the month.
            while (laborDay.DayOfWeek != DayOfWeek.Monday)
            {
                laborDay = laborDay.AddDays(1);
            }
            holidays.Add(laborDay);

            // Thanksgiving (fourth Thursday in November)
            int thanksgivingDay = Enumerable.Range(1, 30).Where(day => new DateTime(year, 11, day).DayOfWeek == DayOfWeek.Thursday).ElementAt(3);
            // Index 3 picks the fourth Thursday. If November 1 is a Wednesday, the Thursdays fall
            // on 2, 9, 16 and 23, which gives 23.
            DateTime thanksgiving = new DateTime(year, 11, thanksgivingDay);
            holidays.Add(thanksgiving);

            // Christmas
            DateTime christmas = AdjustForWeekendHoliday(new DateTime(year, 12, 25));
            holidays.Add(christmas);

            // New Year's Day of next year
            DateTime NewYearsNextyear = AdjustForWeekendHoliday(new DateTime(year + 1, 1, 1));

            // Add it if it's still on the same year
            if (NewYearsNextyear.Year == year)
                holidays.Add(NewYearsNextyear);

            // The set includes December 31 when next year's January 1 falls on a Saturday and is
            // observed on the Friday before.
            return holidays;
        }

        /// <summary>
        /// A Saturday holiday moves back to Friday and a Sunday one moves forward to Monday;
        /// weekdays are returned unchanged.
        /// </summary>
        public static DateTime AdjustForWeekendHoliday(DateTime holiday)
        {
            if (holiday.DayOfWeek == DayOfWeek.Saturday)
            {
                return holiday.AddDays(-1);
            }
            else if (holiday.DayOfWeek == DayOfWeek.Sunday)
            {
                return holiday.AddDays(1);
            }
            else
            {
                return holiday;
            }
        }

        /// <summary>
        /// A demand is missed once its end date is at or before now while its status id is still 1
        /// or 3. IsScheduled covers the same statuses before the end date, so the two never hold
        /// together. A null demand is neither.
        /// </summary>
        public static bool IsMissed(this ProfileTestDemand currentDemand)
        {
            var now = DateTimeOffset.UtcNow;
            return currentDemand != null && currentDemand.DemandEndDate <= now && (currentDemand.DemandStatusId == 1 || currentDemand.DemandStatusId == 3);
        }

        public static bool IsScheduled(this ProfileTestDemand currentDemand)
        {
            var now = DateTimeOffset.UtcNow;
            return currentDemand != null && currentDemand.DemandEndDate > now && (currentDemand.DemandStatusId == 1 || currentDemand.DemandStatusId == 3);
        }

        /// <summary>
        /// Null-safe; true only for status ids 2 and 5.
        /// </summary>
        public static bool IsPassedOrDismissed(this ProfileTestDemand currentDemand)
        {
            return currentDemand != null && (currentDemand.DemandStatusId == 2 || currentDemand.DemandStatusId == 5);
        }

        /// <summary>
        /// The fallback is used when the dictionary is null or lacks the key. A stored value is
        /// returned even if it equals the type's default.
        /// </summary>
        public static TValue GetValueOrFallback<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue fallbackValue)
        {
            if (dict == null || !dict.ContainsKey(key))
            {
                return fallbackValue;
            }
            else
            {
                return dict[key];
            }
        }

        /// <summary>
        /// Returns a copy and leaves the original list untouched. The value is appended only when
        /// default equality finds no match, so callers must keep the returned list.
        /// </summary>
        public static List<T> AddIfMissing<T>(this List<T> list, T value)
        {
            List<T> modifedList = list.Select(x => x).ToList();
            if (!modifedList.Contains(value))
            {
                modifedList.Add(value);
            }
            return modifedList;
        }

        /// <summary>
        /// A null account is neither a single-profile user nor a patient.
        /// </summary>
        public static bool IsSingleProfileUser(this Account account)
        {
            return account != null && (account.AccountTypeId == 2 || account.AccountTypeId == 4);
        }

        public static bool IsPatient(this Account account)
        {
            return account != null && account.AccountTypeId == (int)AccountType.Patient;
        }

        public static bool HasCovid19Survey(this ProfileTest test)
        {
            return test.Results.Any(y => y.IsCovid19SurveyResult());
        }

        /// <summary>
        /// A test can satisfy both checks, because text in Symptoms makes this true even when every
        /// result is a survey.
        /// </summary>
        public static bool HasNonCovid19Test(this ProfileTest test)
        {
            return test.Results.Any(y => !y.IsCovid19SurveyResult()) || !string.IsNullOrEmpty(test.Symptoms);
        }

        public static SessionModel ToSessionModel(this BaselineSession session)
        {
            return new SessionModel()
            {
                BaselineSessionTypeId = session.BaselineSessionTypeId,
                Code = session.Code,
                EndsOn = session.EndsOn,
                GroupName = session.GroupName,
                Name = session.Name,
                ProfileName = session.ProfileName,
                ProtocolName = session.ProtocolName,
                SessionId = session.Id,
                StartsOn = session.StartsOn,
                ProtocolId = session.ProtocolId,
                IsNonBaseline = session.IsNonBaseline,
                OrganizationId = (int)session.OrganizationId
            };
        }

        /// <summary>
        /// SessionId must have a value, because .Value is read from it.
        /// </summary>
        public static BaselineSession ToBaselineSessionEntity(this SessionModel session)
        {
            return new BaselineSession()
            {
                BaselineSessionTypeId = session.BaselineSessionTypeId,
                Code = session.Code,
                EndsOn = session.EndsOn.DateTime,
                GroupName = session.GroupName,
                Name = session.Name,
                ProfileName = session.ProfileName,
                ProtocolName = session.ProtocolName,
                Id = session.SessionId.Value,
                StartsOn = session.StartsOn.DateTime,
                ProtocolId = session.ProtocolId,
                IsNonBaseline = session.IsNonBaseline,
                OrganizationId = session.OrganizationId
            };
        }

        public static OrganizationProtocolItemModel ToOrganizationProtocolItemModel(this OrganizationProtocolItem item)
        {
            return new OrganizationProtocolItemModel()
            {
                OrganizationSurveyId = item.OrganizationSurveyId,
                RegulationMeasureId = item.RegulationMeasureId,
                RegulationMeasureOrder = item.RegulationMeasureOrder,
                OrganizationProtocolItemId = item.OrganizationProtocolItemId
            };
        }

        public static OrganizationProtocolItem ToOrganizationProtocolItem(this OrganizationProtocolItemModel item)
        {
            return new OrganizationProtocolItem()
            {
                OrganizationSurveyId = item.OrganizationSurveyId,
                RegulationMeasureId = item.RegulationMeasureId,
                RegulationMeasureOrder = item.RegulationMeasureOrder,
                OrganizationProtocolItemId = item.OrganizationProtocolItemId
            };
        }

        /// <summary>
        /// Only results with test id 73 have their Data parsed as an OrganizationSurvey, and such a
        /// result counts only when parsing succeeds with survey id 6. Each call parses the data
        /// again.
        /// </summary>
        public static bool IsCovid19SurveyResult(this ProfileTestResult testResult)
        {
            if (testResult.TestId == 73)
            {
                var survey = Utilities.TryDeserializeSnakeOrPascal<OrganizationSurvey>(testResult.Data);
                return survey != null && survey.OrganizationSurveyId == 6;
            }

            return false;
        }

        /// <summary>
        /// All returns true when Tests is empty, so a measure with no tests passes both this check
        /// and IsSurveyMeasure.
        /// </summary>
        public static bool IsBalanceMeasure(this RegulationMeasure measure)
        {
            return measure.Tests.All(x => ((Tests)x.TestId).IsBalance());
        }

        public static bool IsSurveyMeasure(this RegulationMeasure measure)
        {
            return measure.Tests.All(x => ((Tests)x.TestId).IsOrganizationSurvey() || ((Tests)x.TestId).IsVOMS());
        }

        /// <summary>
        /// Six measures count as time-scored.
        /// </summary>
        public static bool IsTimeScoreMeasure(this RegulationMeasures measureEnum)
        {
            return measureEnum == RegulationMeasures.GroupInteraction ||  
            measureEnum == RegulationMeasures.NumberCounting ||
            measureEnum == RegulationMeasures.ImmediateMemory ||
            measureEnum == RegulationMeasures.DelayedMemory ||
            measureEnum == RegulationMeasures.CuedStroop ||
            measureEnum == RegulationMeasures.ReactionTime;
        }

        /// <summary>
        /// Malformed AdditionalData JSON is logged and replaced by an empty model instead of being
        /// thrown, so the mapping still completes.
        /// </summary>
        public static ManageProfileProfile ToManageProfileProfile(this Profile model)
        {
            var additionalData = new ProfileAdditionalDataModel();

            if (!String.IsNullOrEmpty(model.AdditionalData))
            {
                try
                {
                    additionalData = Newtonsoft.Json.JsonConvert.DeserializeObject<ProfileAdditionalDataModel>(model.AdditionalData);
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex, false);
                }
            }

            var profile = new ManageProfileProfile
            {
                AccountEmail = model.AccountEmail,
                AccountPassword = model.AccountPassword,
                AdditionalData = additionalData,
                BaselineStartDate = model.BaselineStartDate,
                BirthDate = model.BirthDate,
                ExternalId = model.ExternalId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Gender = model.Gender,
                GraduationYear = model.GraduationYear,
                Height = model.Height,
                Id = model.Id,
                Weight = model.Weight,
                GroupIds = model.GroupIds,
                IsInactive = model.IsInactive,
                OrganizationId = model.OrganizationId,
                DefaultOrganizationProtocolId = model.ProtocolId
            };
            return profile;
        }

        /// <summary>
        /// A GraduationYear of 1 or less, or null, becomes null, and a missing Id becomes 0.
        /// AdditionalData is serialized back to JSON, so a null model is stored as the text null.
        /// </summary>
        public static Profile ToProfile(this ManageProfileProfile model)
        {
            var profile = new Profile
            {
                AccountEmail = model.AccountEmail,
                AccountPassword = model.AccountPassword,
                AdditionalData = Newtonsoft.Json.JsonConvert.SerializeObject(model.AdditionalData),
                BaselineStartDate = model.BaselineStartDate,
                BirthDate = model.BirthDate,
                ExternalId = model.ExternalId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Gender = model.Gender,
                GraduationYear = model.GraduationYear > 1 ? model.GraduationYear : null,
                Height = model.Height,
                Id = model.Id ?? 0,
                Weight = model.Weight,
                GroupIds = model.GroupIds,
                IsInactive = model.IsInactive,
                OrganizationId = model.OrganizationId,
                ProtocolId = model.DefaultOrganizationProtocolId
            };
            return profile;
        }

        public static bool IsMassSession(this BaselineSessionTypes sessionType)
        {
            return sessionType == BaselineSessionTypes.Covid19SurveySession || 
                sessionType == BaselineSessionTypes.OldMassBaselineSession ||
                sessionType == BaselineSessionTypes.GroupSession ||
                sessionType == BaselineSessionTypes.GroupSingleTest;
        }

        public static bool IsCodelessSession(this BaselineSessionTypes sessionType)
        {
            return sessionType == BaselineSessionTypes.ReadyCheck3TestSession ||
                sessionType == BaselineSessionTypes.FakeCodeAssessment ||
                sessionType == BaselineSessionTypes.FakeCodeScreening;
        }

        /// <summary>
        /// These sets overlap: GroupSingleTest is also a mass session, and FakeCodeScreening is
        /// also codeless.
        /// </summary>
        public static bool IsSingleTest(this BaselineSessionTypes sessionType)
        {
            return sessionType == BaselineSessionTypes.Covid19SurveySession ||
                sessionType == BaselineSessionTypes.OldSymptomSession ||
                sessionType == BaselineSessionTypes.OldSymptomSessionNewProfile ||
                sessionType == BaselineSessionTypes.ExistingProfileSingleTest ||
                sessionType == BaselineSessionTypes.NewProfileSingleTest ||
                sessionType == BaselineSessionTypes.GroupSingleTest ||
                sessionType == BaselineSessionTypes.FakeCodeScreening;
        }

        /// <summary>
        /// A single generator shared by all Shuffle calls, created when the class is first used.
        /// </summary>
        private static Random rng = new Random();
    }
}
