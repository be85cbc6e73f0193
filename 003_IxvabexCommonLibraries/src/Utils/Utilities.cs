/*
 * Turns 1 to 9 into ordinal words and larger numbers into suffixed ordinals. It holds two shared
 * Json.NET settings objects that differ only in their naming strategy. DeserializeSnakeOrPascal
 * picks one of them by looking at the input's first letter and retries with the other on a
 * serialization error. The Try wrappers log any exception through StaticLogger and return a
 * default value instead of throwing.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Text.RegularExpressions;

namespace Ixvabex.Common.Libraries.Utils
{
    public static class Utilities
    {
        public static string GetOrdinalNumber(int num)
        {
            switch (num)
            {
                case 1:
                    return "First";
                case 2:
                    return "Second";
                case 3:
                    return "Third";
                case 4:
                    return "Fourth";
                case 5:
                    return "Fifth";
                case 6:
                    return "Sixth";
                case 7:
                    return "Seventh";
                case 8:
                    return "Eighth";
                case 9:
                    return "Ninth";
                default:
                    // The teens take "th" whatever their last digit: 11, 112 and 213 give "11th",
                    // "112th" and "213th", while 21 gives "21st" and 22 gives "22nd". Zero gives
                    // "0th". Negative numbers get "th" because C# remainders keep the sign, so -1
                    // gives "-1th".
                    if (num % 100 >= 11 && num % 100 <= 13)
                        return $"{num}th";
                    return num % 10 == 1 ? $"{num}st" : num % 10 == 2 ? $"{num}nd" : num % 10 == 3 ? $"{num}rd" : $"{num}th";
            }
        }

        #region Json
        /// <summary>
        /// Both settings objects are built when the class is first used, from
        /// JsonConvert.DefaultSettings. That delegate must already be set by then, or the Invoke
        /// call throws and the type fails to initialize.
        /// </summary>
        public static readonly JsonSerializerSettings PascalCaseSerializer = BuildPascalCaseSerializer();
        public static readonly JsonSerializerSettings SnakeCaseSerializer = BuildSnakeCaseSerializer();

        private static JsonSerializerSettings BuildPascalCaseSerializer()
        {
            JsonSerializerSettings piecewiseSettings = JsonConvert.DefaultSettings.Invoke();
            piecewiseSettings.Formatting = piecewiseSettings.Formatting;
            // When these settings serialize, members holding their type's default value or null
            // are left out of the JSON.
            piecewiseSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
            piecewiseSettings.NullValueHandling = NullValueHandling.Ignore;
            piecewiseSettings.DateFormatHandling = piecewiseSettings.DateFormatHandling;
            piecewiseSettings.DateTimeZoneHandling = piecewiseSettings.DateTimeZoneHandling;
            piecewiseSettings.ContractResolver = new DefaultContractResolver();

            return piecewiseSettings;
        }
        private static JsonSerializerSettings BuildSnakeCaseSerializer()
        {
            JsonSerializerSettings piecewiseSettings = JsonConvert.DefaultSettings.Invoke();

            piecewiseSettings.Formatting = piecewiseSettings.Formatting;
            piecewiseSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
            piecewiseSettings.NullValueHandling = NullValueHandling.Ignore;
            piecewiseSettings.DateFormatHandling = piecewiseSettings.DateFormatHandling;
            piecewiseSettings.DateTimeZoneHandling = piecewiseSettings.DateTimeZoneHandling;
            // SnakeCaseNamingStrategy maps a member such as FirstName to the JSON name first_name.
            piecewiseSettings.ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            };

            return piecewiseSettings;
        }
        /// <summary>
        /// Any exception, including a malformed-JSON reader error or a failure of the fallback
        /// attempt, is logged and turned into default(T).
        /// </summary>
        public static T TryDeserializeSnakeOrPascal<T>(string data)
        {
            try
            {
                return DeserializeSnakeOrPascal<T>(data);
            } 
            catch(Exception e)
            {
                StaticLogger.TryLogException(e);
                return default(T);
            }
        }
        public static T DeserializeSnakeOrPascal<T>(this string data)
        {
            T result = default(T);
            // Null or empty input returns default(T) without calling the parser.
            if (string.IsNullOrEmpty(data))
                return result;
            // Matches when an uppercase ASCII letter comes before any lowercase one, skipping
            // braces, quotes and digits. {"Name":1} picks Pascal, while {"first_name":1} picks
            // snake case.
            var isPascal = Regex.Match(data, @"^[^a-z]*[A-Z]").Success;
            try
            {
                if (isPascal)
                    result = JsonConvert.DeserializeObject<T>(data, PascalCaseSerializer);
                else
                    result = JsonConvert.DeserializeObject<T>(data, SnakeCaseSerializer);
            }
            catch (JsonSerializationException)
            {
                // Only JsonSerializationException triggers the retry with the other naming. A
                // JsonReaderException from malformed JSON is a sibling type and propagates, as
                // does any exception from this second attempt.
                if (isPascal)
                    result = JsonConvert.DeserializeObject<T>(data, SnakeCaseSerializer);
                else
                    result = JsonConvert.DeserializeObject<T>(data, PascalCaseSerializer);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Returns null when the evaluation throws.
        /// </summary>
        public static double? TryEvaluate(Func<double> evaluate)
        {
            try
            {
                return evaluate();
            }
            catch (Exception e)
            {
                // The exception is logged before null is returned, so a failed evaluation still
                // leaves a trace.
                StaticLogger.TryLogException(e);
                return null;
            }
        }
    }
}
