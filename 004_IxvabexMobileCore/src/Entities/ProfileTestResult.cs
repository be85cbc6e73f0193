/*
 * Holds one test result that is stored in Realm and sent as JSON, built from a TrialDataModel or
 * copied with Clone. Data keeps the raw JSON text, and DataDict parses it on first read and caches
 * the result; writing DataDict serializes the value back into Data. UpSyncReasons is stored the
 * same way, as JSON text in UpSyncReasonsJson. GetIxvabexOrTimeScore picks which number to report
 * from the test kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Realms;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Utils;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Models.TestData;
using Ixvabex.Mobile.Core.Utils;

namespace Ixvabex.Mobile.Core.Entities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Preserve(true, false)]
	public class ProfileTestResult : RealmObject, ISyncUpdatable
	{
		#region Constants

		public const string Reason_UploadDataColumn = "UploadDataColumn";

		#endregion

		#region Fields

		private Dictionary<string, object> _dataDict;
		private string _name;

		#endregion

		#region Constructors

		[Preserve]
		public ProfileTestResult()
		{
		}

		public ProfileTestResult(TrialDataModel trialData)
		{
			TestId = trialData.TestId;
			Score = trialData.Score;
			Data = trialData.Data;
			DisplayData = trialData.DisplayData;

			// Only skipped trials get a status here; otherwise PassFailStatusId stays null.
			if (trialData.IsSkipped)
				PassFailStatusId = (short)PassFailStatuses.Skipped;

			CompletedOn = trialData.CompletedOn;
			RegulationMeasureId = trialData.RegulationMeasureId;
			OrganizationSurveyId = trialData.OrganizationSurveyId;
		}

		#endregion

		#region Properties - Schema

		/// <summary>
		///     Used to allow realm inserts with GUID Primary key
		/// </summary>
		[Realms.PrimaryKey]
		[Preserve]
		public string ClientId { get; set; } = Guid.NewGuid().ToString("N");


		[JsonProperty]
		[Preserve]
		public int Id { get; set; }

		[JsonProperty]
		[Preserve]
		public int TestId { get; set; }

		/// <summary>
		/// Test is a cast view over TestId and is not stored by Realm, so TestId is the stored
		/// value.
		/// </summary>
		[Ignored]
		public Tests Test
		{
			get => (Tests)TestId;
			set => TestId = (int)value;
		}

		[JsonProperty]
		[Preserve]
		public double Score { get; set; }

		[JsonProperty]
		[Preserve]
		public string Display { get; set; }

		[JsonProperty]
		[Preserve]
		public double? AltValue { get; set; }

		[JsonProperty]
		[Preserve]
		public bool IsExcluded { get; set; }

		[JsonProperty]
		[Preserve]
		public string Data { get; set; }

		[JsonProperty]
		[Preserve]
		public string DisplayData { get; set; }

		[Ignored]
		public Dictionary<string, object> DataDict
		{
			get
			{
				// Data is parsed only while the cache is empty, so if Data is later assigned
				// directly, the getter still returns the old dictionary; a null Data gives null.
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
				// Keeps the cache and the stored text in step; assigning null stores the JSON text
				// "null" in Data.
				Data = JsonConvert.SerializeObject(value);
			}
		}

		[Ignored]
		public string Name
		{

			// _name is not stored, so a reloaded object falls back to the test's description.
			get => _name ?? Test.DescriptionAttr();
			set => _name = value;
		}

		[JsonProperty]
		[Preserve]
		public short? PassFailStatusId { get; set; }


		/// <summary>
		/// Only FailTimedOut and Incomplete count as failures; Skipped and null do not.
		/// </summary>
		[Ignored]
		public bool IsFail => PassFailStatusId == (int)PassFailStatuses.FailTimedOut ||
							  PassFailStatusId == (int)PassFailStatuses.Incomplete;

		[JsonProperty]
		[JsonConverter(typeof(IsoDateTimeConverter))]
		[Preserve]
		public DateTimeOffset? CompletedOn { get; set; }

		[JsonProperty]
		[Preserve]
		public int? RegulationMeasureId { get; set; }

		[JsonIgnore]
		[Preserve]
		public bool NeedsSync { get; set; }

		[JsonProperty]
		[Preserve]
		public bool IsPractice { get; set; }

		[JsonProperty]
		[Ignored]
		public SyncOperation SyncOperation { get; set; }

		/// <summary>
		/// Each instance gets a GUID with hyphens, unlike ClientId's "N" format.
		/// </summary>
		[JsonProperty]
		[Preserve]
		public string UniqueId { get; set; } = Guid.NewGuid().ToString();

		[JsonProperty]
		[Preserve]
		public short? MeasureRepeatNumber { get; set; }


		[JsonProperty]
		[Preserve]
		public int? OrganizationSurveyId { get; set; }

		/// <summary>
		///     List of reasons this may need to be synced
		/// </summary>
		[JsonIgnore]
		[Ignored]
		public List<string> UpSyncReasons
		{
			// Each read returns a new list, so add to a copy and assign it back; changing the
			// returned list changes nothing.
			get => UpSyncReasonsJson == null ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(UpSyncReasonsJson);
			set => UpSyncReasonsJson = JsonConvert.SerializeObject(value);
		}


		/// <summary>
		///     Serialized list of reason this may need to be synced
		/// </summary>
		[JsonIgnore]
		[Preserve]
		public string UpSyncReasonsJson { get; set; }


		[JsonIgnore]
		[Preserve]
		public string ProfileTestUniqueId { get; set; }

		#endregion

		#region Methods

		/// <summary>
		///     Returns score if not RT, SIT or IC test else the time in seconds
		/// </summary>
		/// <returns></returns>
		public double? GetIxvabexOrTimeScore()
		{
			if (Test.IsReaction() || Test.IsImpulseControl() || Test.IsInspectionTime())
			{
				if (!string.IsNullOrEmpty(Display))
				{
					// Only digit characters are kept, so "1,234 ms" gives 1234, and a decimal
					// point is dropped too: "0.45" gives 45.
					var strOnlyNumbers = new string(Display.Where(char.IsDigit).ToArray());

					if (double.TryParse(strOnlyNumbers, out var result)) return result;
				}

				return null;
			}

			// Number counting reports the time in seconds, taken from MillisecondsToComplete in
			// DisplayData.
			if(Test.IsNumberCounting())
            {
				if(!string.IsNullOrEmpty(DisplayData))
                {
					NumberCountingTestDisplayData data = null;
					try
					{
						data = Utilities.DeserializeSnakeOrPascal<NumberCountingTestDisplayData>(DisplayData);
					}
					catch(Exception e)
                    {
						DebugHelper.DebugException(e);
                    }
				
					// If deserialization throws, the exception is logged and this falls to 0, so
					// the method returns 0 rather than null.
					var duration = data?.MillisecondsToComplete ?? 0;

					// 12346 ms becomes 12.346, rounded to 12.35.
					var score = Math.Round((decimal)(duration / 1000.0), 2);

					return (double)score;
				}

				return null;
			}

			return Score;
		}

		public virtual ProfileTestResult Clone()
		{
			// ClientId is not copied and gets a fresh GUID, so the clone is a separate Realm row
			// that shares UniqueId; NeedsSync and SyncOperation stay at their defaults, and Name
			// copies the resolved name.
			return new ProfileTestResult
			{
				AltValue = AltValue,
				CompletedOn = CompletedOn,
				Data = Data,
				Display = Display,
				DisplayData = DisplayData,
				Id = Id,
				Name = Name,
				Score = Score,
				Test = Test,
				IsExcluded = IsExcluded,
				IsPractice = IsPractice,
				TestId = TestId,
				UniqueId = UniqueId,
				MeasureRepeatNumber = MeasureRepeatNumber,
				OrganizationSurveyId = OrganizationSurveyId,
				RegulationMeasureId = RegulationMeasureId,
				PassFailStatusId = PassFailStatusId,
				UpSyncReasonsJson = UpSyncReasonsJson,
				ProfileTestUniqueId = ProfileTestUniqueId
			};
		}

		#endregion
	}
}
