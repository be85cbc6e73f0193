/*
 * Makes detached copies of Realm entities. A generic reflection copier moves only scalar
 * properties. The type-specific overloads call it and then clone child objects and collections
 * into the copy. The list helper sends each element type to its matching overload, so types with
 * an overload get deep copies and all other types get scalar-only copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Core.Extensions
{
	public static class MappingExtensions
	{
		public static OrganizationProtocol CloneToNonRealmObject(this OrganizationProtocol obj)
		{
			// The generic copier skips collection properties, so the child Items are cloned
			// separately and added to the copy afterwards.
			var items = obj.Items.Select(x => x.CloneToNonRealmObject()).ToList();

			var result = obj.CloneToNonRealmObject<OrganizationProtocol>();

			foreach (var item in items)
			{
				result.Items.Add(item);
			}

			return result;
		}

		public static RegulationMeasure CloneToNonRealmObject(this RegulationMeasure obj)
		{
			var result = obj.CloneToNonRealmObject<RegulationMeasure>();

			var tests = obj.Tests.Select(x => x.CloneToNonRealmObject()).ToList();

			foreach (var test in tests)
			{
				result.Tests.Add(test);
			}

			return result;
		}

		public static ProfileTest CloneToNonRealmObject(this ProfileTest obj)
		{
			var result = obj.Clone();

			var list = obj.Results.Select(x => x.CloneToNonRealmObject()).ToList();

			foreach (var item in list)
			{
				result.Results.Add(item);
			}

			return result;
		}

		public static ProfileTestResult CloneToNonRealmObject(this ProfileTestResult obj)
		{
			ProfileTestResult result = obj.Clone();

			return result;
		}

		public static Profile CloneToNonRealmObject(this Profile obj)
		{
			var result = obj.CloneToNonRealmObject<Profile>();

			// Only scalars came across above, so the related object is cloned on its own; a null
			// reference stays null on the copy.
			result.OrgProtocol = obj.OrgProtocol?.CloneToNonRealmObject();

			var list = obj.Groups.Select(x => x.CloneToNonRealmObject()).ToList();

			foreach (var item in list)
			{
				result.Groups.Add(item);
			}

			return result;
		}

		public static AccountProfile CloneToNonRealmObject(this AccountProfile obj)
		{
			var result = obj.CloneToNonRealmObject<AccountProfile>();

			// Both references are cloned separately; either may be null and then stays null on the
			// copy.
			result.Profile = obj.Profile?.CloneToNonRealmObject();
			result.Account = obj.Account?.CloneToNonRealmObject();

			return result;
		}

		/// <summary>
		/// Creates a new T and copies each readable and writable property whose type is primitive,
		/// enum, DateTime, DateTimeOffset, string, Guid or Nullable; references and collections
		/// keep their new-object defaults. Properties come from the static type T, so a subclass
		/// instance passed as its base type loses its subclass properties.
		/// </summary>
		public static T CloneToNonRealmObject<T>(this T obj) where T : RealmObject, new()
		{
			if (obj == null)
				return null;

			if (typeof(T) == typeof(OrganizationSurvey))
				throw new Exception("OrganizationSurvey not supported yet!");

			var result = new T();

			foreach (var property in typeof(T).GetProperties())
			{
				if (property.SetMethod != null && property.GetMethod != null)
				{
					var type = property.PropertyType;

					if (type.IsPrimitive || type.IsEnum || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(string) || type == typeof(Guid) || Nullable.GetUnderlyingType(type) != null)
					{
						// ClientId, SyncOperation and NeedsSync are never copied and keep the new
						// object's defaults.
						if (property.Name != "ClientId" && property.Name != "SyncOperation" && property.Name != "NeedsSync")
							result.GetType().GetProperty(property.Name).SetValue(result, property.GetValue(obj));
					}
				}
			}

			return result;
		}

		public static List<T> CloneToNonRealmObjectList<T>(this IEnumerable<T> list) where T : RealmObject, new()
		{
			if (list == null)
				return null;

			// Inside this generic method the clone call binds to the generic overload, so T is
			// checked at run time and each element is cast to reach its specific overload; for
			// example, a Profile list gets its groups cloned too.
			if (typeof(T) == typeof(OrganizationProtocol))
			{
				return list.ToList().Select(x => (x as OrganizationProtocol).CloneToNonRealmObject() as T).ToList();
			}
			else if (typeof(T) == typeof(RegulationMeasure))
			{
				return list.ToList().Select(x => (x as RegulationMeasure).CloneToNonRealmObject() as T).ToList();
			}
			else if (typeof(T) == typeof(ProfileTest))
			{
				return list.ToList().Select(x => (x as ProfileTest).CloneToNonRealmObject() as T).ToList();
			}
			else if (typeof(T) == typeof(Profile))
			{
				return list.ToList().Select(x => (x as Profile).CloneToNonRealmObject() as T).ToList();
			}
			else if (typeof(T) == typeof(AccountProfile))
			{
				return list.ToList().Select(x => (x as AccountProfile).CloneToNonRealmObject() as T).ToList();
			}
			else
				return list.ToList().Select(x => x.CloneToNonRealmObject()).ToList();
		}
	}
}
