/*
 * Holds the data of one trial in memory and as JSON, and ProfileTestResult's constructor copies it
 * into a stored result. DataDict parses Data lazily and caches it, the same way ProfileTestResult
 * does.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ixvabex.Common.Libraries.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
	/// <summary>
	///     This is a model to handle creating a profile test result more than once
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class TrialDataModel
	{
		#region Fields

		private Dictionary<string, object> _dataDict;

		#endregion

		#region Properties

		[JsonProperty]
		public int TestId { get; set; }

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
				if (_dataDict == null && Data != null)
				{
					_dataDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(Data);
					return _dataDict;
				}

				return _dataDict;
			}
			set
			{
				_dataDict = value;
				Data = JsonConvert.SerializeObject(value);
			}
		}

		/// <summary>
		/// It has no JsonProperty, so under opt-in serialization it is never written to or read
		/// from JSON; ProfileTestResult maps true to the Skipped status.
		/// </summary>
		public bool IsSkipped { get; set; }

		[JsonProperty]
		[JsonConverter(typeof(IsoDateTimeConverter))]
		public DateTimeOffset? CompletedOn { get; set; }

		[JsonProperty]
		public int? RegulationMeasureId { get; set; }

		[JsonProperty]
		public short? MeasureRepeatNumber { get; set; }

		[JsonProperty]
		public int? OrganizationSurveyId { get; set; }

		#endregion
	}
}
