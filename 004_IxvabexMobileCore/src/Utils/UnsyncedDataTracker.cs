/*
 * Keeps live counts of local Realm records waiting to sync and calls a caller-supplied callback
 * whenever any count changes. Demands, tests and events qualify when their Id is 0 or NeedsSync is
 * set, and test results qualify on NeedsSync alone. OnInitialize runs the four queries, subscribes
 * to their change events, seeds the counts and fires the callback once. OnDestroy detaches the
 * handlers. Until OnInitialize runs, every count is 0 and HasUnsyncedItems is false.
 */
using System;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using System.Linq;

namespace Ixvabex.Mobile.Core.Utils
{
    public class UnsyncedDataTracker
    {
		private Action OnChangeAction;

		private IRealmCollection<ProfileTestDemand> UnsyncedDemands { get; set; }
		public IRealmCollection<ProfileTest> UnsyncedTests { get; set; }
		public IRealmCollection<ProfileTestResult> UnsyncedTestResults { get; set; }
		private IRealmCollection<ProfileEvent> UnsyncedEvents { get; set; }
		public int UnsyncedDemandCount { get; set; }
		public int UnsyncedTestResultCount { get; set; }
		public int UnsyncedEventCount { get; set; }
		public int UnsyncedTestCount { get; set; }
		/// <summary>
		/// Null when nothing is pending. When tests are pending it shows their count as text. When
		/// only demands, results or events are pending it is an empty string: with 0 tests and 2
		/// events the result is "".
		/// </summary>
		public string UnsyncedTestDisplay => !HasUnsyncedItems ? null : UnsyncedTestCount > 0 ? UnsyncedTestCount.ToString() : "";

		public bool HasUnsyncedItems => UnsyncedDemandCount + UnsyncedTestResultCount + UnsyncedTestCount + UnsyncedEventCount > 0;

		public UnsyncedDataTracker(Action onChangeAction)
        {
			OnChangeAction = onChangeAction;
		}
		/// <summary>
		/// The realm passed in must stay open while the subscriptions are active, because the live
		/// collections come from it.
		/// </summary>
		public void OnInitialize(Realm realm)
		{
			// Subscribe to change notifications for unsynced demands
			UnsyncedDemands = realm.All<ProfileTestDemand>().Where(i => i.Id == 0 || i.NeedsSync).AsRealmCollection();
			UnsyncedDemands.CollectionChanged += SetUnsyncedDemandCount;
			// The count is read once here, because the handler only runs after a later change.
			UnsyncedDemandCount = UnsyncedDemands.Count;
			// Subscribe to change notifications for unsynced tests
			UnsyncedTests = realm.All<ProfileTest>().Where(i => i.Id == 0 || i.NeedsSync).AsRealmCollection();
			UnsyncedTests.CollectionChanged += SetUnsyncedTestCount;
			UnsyncedTestCount = UnsyncedTests.Count;
			// Subscribe to change notifications for unsynced test results
			UnsyncedTestResults = realm.All<ProfileTestResult>().Where(i => i.NeedsSync).AsRealmCollection();
			UnsyncedTestResults.CollectionChanged += SetUnsyncedTestResultCount;
			UnsyncedTestResultCount = UnsyncedTestResults.Count;
			// Subscribe to change notifications for unsynced events
			UnsyncedEvents = realm.All<ProfileEvent>().Where(i => i.Id == 0 || i.NeedsSync).AsRealmCollection();
			UnsyncedEvents.CollectionChanged += SetUnsyncedEventCount;
			UnsyncedEventCount = UnsyncedEvents.Count;
			// Fires once so the owner can show the initial counts without waiting for a change.
			OnChangeAction.Invoke();
		}
		/// <summary>
		/// The null checks let OnDestroy be called before OnInitialize without throwing.
		/// </summary>
		public void OnDestroy()
		{
			// Stop listening for change notifications on unsynced demands
			if (UnsyncedDemands != null) UnsyncedDemands.CollectionChanged -= SetUnsyncedDemandCount;
			// Stop listening for change notifications on unsynced tests
			if (UnsyncedTests != null) UnsyncedTests.CollectionChanged -= SetUnsyncedTestCount;
			// Stop listening for change notifications on unsynced test results
			if (UnsyncedTestResults != null) UnsyncedTestResults.CollectionChanged -= SetUnsyncedTestResultCount;
			// Stop listening for change notifications on unsynced events
			if (UnsyncedEvents != null) UnsyncedEvents.CollectionChanged -= SetUnsyncedEventCount;
		}
		void SetUnsyncedDemandCount(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Recounts the whole collection instead of applying the event's added and removed
			// items, so the event arguments go unused.
			UnsyncedDemandCount = UnsyncedDemands.Count;
			OnChangeAction.Invoke();
		}
		void SetUnsyncedTestCount(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UnsyncedTestCount = UnsyncedTests.Count;
			OnChangeAction.Invoke();
		}
		void SetUnsyncedTestResultCount(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UnsyncedTestResultCount = UnsyncedTestResults.Count;
			OnChangeAction.Invoke();
		}
		void SetUnsyncedEventCount(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UnsyncedEventCount = UnsyncedEvents.Count;
			OnChangeAction.Invoke();
		}
	}
}
