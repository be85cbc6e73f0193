/*
 * Models the JSON record of one cued Stroop test set. The test holds a skip flag, a set number and
 * a list of trials. Each trial holds its timestamps, reaction time, failure flag and one stimulus,
 * and the stimulus holds the cue, word, color, expected color answer and color response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.TestData
{
    public class CuedStroopTestData
    {
        [JsonProperty("isSkipped")]
        public bool IsSkipped { get; set; }

        [JsonProperty("cuedStroopSetNumber")]
        public int CuedStroopSetNumber { get; set; }
        [JsonProperty("trials")]
        public List <CuedStroopTrialData> Trials { get; set; }
    }

    public class CuedStroopTrialData
    {
        /// <summary>
        /// These timestamps are read and written as ISO 8601 strings by IsoDateTimeConverter, and a
        /// missing or null value deserializes to null.
        /// </summary>
        [JsonProperty("startedOn")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? StartedOn { get; set; }
        [JsonProperty("appearedOn")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? AppearedOn { get; set; }
        [JsonProperty("completedOn")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? CompletedOn { get; set; }
        [JsonProperty("reactionTime")]
        public double ReactionTime { get; set; }
        [JsonProperty("isFailure")]
        public bool IsFailure { get; set; }
        [JsonProperty("stimulus")]
        public CuedStroopStimulus Stimulus { get; set; }
    }

    public class CuedStroopStimulus
    {
        [JsonProperty("stimulusType")]
        public CuedStroopSimulusType StimulusType { get; set; }
        [JsonProperty("cue")]
        public string Cue { get; set; }
        [JsonProperty("word")]
        public string Word { get; set; }
        [JsonProperty("color")]
        public CuedStroopColor Color { get; set; }
        /// <summary>
        /// This value is not serialized, so after a JSON round trip it is back at its default.
        /// </summary>
        [JsonIgnore]
        public CuedStroopAnswer DirectionalAnswer { get; set; }
        [JsonProperty("colorAnswer")]
        public CuedStroopColor ColorAnswer { get; set; }
        [JsonProperty("colorResponse")]
        public CuedStroopColor ColorResponse { get; set; }
    }
}
