/*
 * Models one test trial whose Data string holds a JSON object, with DataDict giving lazy, cached
 * dictionary access to it. Under MemberSerialization.OptIn only members marked JsonProperty are
 * serialized, so Test, DataDict and IsSkipped stay out of the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ixvabex.Common.Libraries.Enums;

namespace Ixvabex.Common.Libraries.TestData
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TrialDataModel
    {
        private Dictionary<string, object> _dataDict;

        [JsonProperty]
        public int TestId { get; set; }
        /// <summary>
        /// Casts TestId to Tests without checking that the value names a defined member.
        /// </summary>
        public Tests Test => (Tests)TestId;
        [JsonProperty]
        public double Score { get; set; }
        [JsonProperty]
        public string Data { get; set; }
        [JsonProperty]
        public string DisplayData { get; set; }
        public Dictionary<string, object> DataDict
        {
            get
            {
                // Parses Data on first access and caches the result. When Data is null this
                // returns the cache, which is null unless the setter ran, and assigning Data later
                // does not rebuild a dictionary that was already built.
                if (_dataDict != null || Data == null) return _dataDict;

                _dataDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(this.Data);
                return _dataDict;
            }
            set
            {
                _dataDict = value;
                // Keeps Data in step with the dictionary, so serializing the model writes out the
                // assigned dictionary.
                Data = JsonConvert.SerializeObject(value);
            }
        }
        public bool IsSkipped { get; set; }

        /// <summary>
        /// Read and written as an ISO 8601 string by IsoDateTimeConverter.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? CompletedOn { get; set; }

        [JsonProperty]
        public int? RegulationMeasureId { get; set; }

        [JsonProperty]
        public short? MeasureRepeatNumber { get; set; }
    }
}
