using Realms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using System;

namespace Ixvabex.Mobile.Core.Entities
{
	/// <summary>
	/// ClientId is the Realm key; Id is the server's identifier.
	/// </summary>
	public partial class MobileWebview : RealmObject, ISyncEntity
	{
		/// <summary>Locally generated unique identifier used as the primary key.</summary>
		[JsonIgnore]
		[PrimaryKey]
		public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

		/// <summary>ID for this Mobile Webview.</summary>
		/// <returns>Json Mobile sync endpoint name: Id</returns>
		public int Id { get; set; }

		public string Url { get; set; }
		public string Title { get; set; }

		/// <summary>
		/// Serialized in ISO 8601 form; null means no end date.
		/// </summary>
		[JsonConverter(typeof(IsoDateTimeConverter))]
		public DateTimeOffset? EndDate { get; set; }

		public bool OnlyShowOnce { get; set; }

		public bool ShowOnEveryLogin { get; set; }

		/// <summary>
		/// Intervals of how many minutes to show the webpage at. Null means no interval.
		/// </summary>
		public int? ShowOnIntervalMinutes { get; set; }

		/// <summary>
		/// These local display-tracking fields are left out of JSON, so a sync payload never
		/// carries or overwrites them.
		/// </summary>
		[JsonIgnore]
		public bool HasBeenShown { get; set; } = false;

		[JsonIgnore]
		public bool HasBeenShownThisLogin { get; set; } = false;

		[JsonIgnore]
		public DateTimeOffset? LastShown { get; set; } = null;

		/// <summary>
		/// Realm does not persist this; it resets after the object is reloaded from the store.
		/// </summary>
		[Realms.Ignored]
		public SyncOperation SyncOperation { get; set; }
	}
}
