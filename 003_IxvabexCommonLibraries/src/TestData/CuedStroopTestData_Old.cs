using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.TestData
{
    /// <summary>
    /// Older trial layout that keeps trial attributes as a JSON string in Data rather than as typed
    /// fields.
    /// </summary>
    public class CuedStroopTestData_Old
    {
        [JsonProperty("trials")]
        public List <CuedStroopTrialData_Old> Trials { get; set; }
    }

    /// <summary>
    /// Int fields that are absent from the JSON read as 0, not null.
    /// </summary>
    public class CuedStroopTrialData_Old
    {
        /// <summary>
        /// Not sent in the database
        /// </summary>
        /// <value>The test identifier.</value>
        [JsonProperty("test_id")]
        public int TestId { get; set; }

        /// <summary>
        /// Our custom scoring for the trial
        /// </summary>
        [JsonProperty("score")]
        public double Score { get; set; }

        /// <summary>
        /// All our attributes stored seperately in JSON, parse them in the backend
        /// Note: They are re-ordered in the back end
        /// </summary>
        /// <value>The data.</value>
        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// Not sent to the db
        /// </summary>
        /// <value>The data object.</value>
        [JsonIgnore]
        public CuedStroopTrialDataData_Old DataObject { get; set; }

        /// <summary>
        /// IsoDateTimeConverter reads and writes ISO 8601 text, which keeps the offset; null stays
        /// null.
        /// </summary>
        [JsonProperty("completed_on")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? CompletedOn { get; set; }

        /// <summary>
        /// A missing value deserializes as 0, which cannot be told apart from a real id of 0.
        /// </summary>
        [JsonProperty("regulation_measure_id")]
        public int RegulationMeasureId { get; set; }
    }

    /// <summary>
    /// Typed form of the Data string. It is only populated by code that parses Data, since the
    /// serializer ignores DataObject.
    /// </summary>
    public class CuedStroopTrialDataData_Old
    {
        [JsonProperty("startedOn")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? StartedOn { get; set; }
        [JsonProperty("appearedOn")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? AppearedOn { get; set; }
        [JsonProperty("completedOn")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? CompletedOn { get; set; }
        [JsonProperty("randomNum")]
        public double RandomNum { get; set; }
        [JsonProperty("reactionTime")]
        public double ReactionTime { get; set; }
        [JsonProperty("isFailure")]
        public bool IsFailure { get; set; }
        [JsonProperty("stimulusType")]
        public int StimulusType { get; set; }
        /// <summary>
        /// The newer stimulus type is shared with the old layout, so changes to it affect both
        /// formats.
        /// </summary>
        [JsonProperty("stimulus")]
        public CuedStroopStimulus Stimulus { get; set; }
        [JsonProperty("cuedStroopSetNumber")]
        public int CuedStroopSetNumber { get; set; }
    }
}
