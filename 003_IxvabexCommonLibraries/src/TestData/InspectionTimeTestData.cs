/*
 * Defines two shapes for inspection time trials. The display form has the trial number, frame
 * count, side flag, side clicked and failure flag. The full record adds start, appearance and
 * completion times and a refresh rate adjustment. In both, IsCorrect is the negation of IsFailure
 * and is left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.TestData
{
    public class InspectionTimeDisplayData
    {
        [JsonProperty("trials")]
        public List <InspectionTimeTrialDisplayData> Trials { get; set; }
    }

    public class InspectionTimeTrialDisplayData
    {
        [JsonProperty("trialNumber")]
        public int TrialNumber { get; set; }

        [JsonProperty("frameCount")]
        public int FrameCount { get; set; }

        [JsonProperty("isLeft")]
        public bool IsLeft { get; set; }

        [JsonProperty("isFailure")]
        public bool IsFailure { get; set; }

        [JsonProperty("sideClicked")]
        public string SideClicked { get; set; }

        /// <summary>
        /// This is computed on every read, so it cannot disagree with IsFailure; for example,
        /// IsFailure false gives true.
        /// </summary>
        [JsonIgnore]
        public bool IsCorrect { get => !IsFailure; }
    }

    public class InspectionTimeTestData
    {
        [JsonProperty("trials")]
        public List <InspectionTimeTrialData> Trials { get; set; }
    }

    public class InspectionTimeTrialData
    {
        [JsonProperty("trialNumber")]
        public int TrialNumber { get; set; }

        [JsonProperty("frameCount")]
        public int FrameCount { get; set; }

        /// <summary>
        /// StartedOn and AppearedOn default to DateTime.MinValue when missing from the JSON,
        /// whereas CompletedOn can be null.
        /// </summary>
        [JsonProperty("startedOn")]
        public DateTime StartedOn { get; set; }

        [JsonProperty("appearedOn")]
        public DateTime AppearedOn { get; set; }

        [JsonProperty("completedOn")]
        public DateTime? CompletedOn { get; set; }

        [JsonProperty("refreshRateAdjustmentMs")]
        public double RefreshRateAdjustmentMs { get; set; }

        [JsonProperty("isLeft")]
        public bool IsLeft { get; set; }

        [JsonProperty("isFailure")]
        public bool IsFailure { get; set; }

        [JsonProperty("sideClicked")]
        public string SideClicked { get; set; }

        [JsonIgnore]
        public bool IsCorrect { get => !IsFailure; }
    }
}
