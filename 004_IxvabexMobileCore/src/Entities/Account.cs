/*
 * Stores the signed-in user's identity, session token, device details, account flags and sync
 * position as a Realm object whose auto-properties Realm persists. SyncService updates
 * SyncValidationId and LastSyncedOn after it stores each downloaded payload; the other fields are
 * set elsewhere.
 */
using System;
using Realms;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// The signed-in account, as returned by the account endpoints and kept as the single Account
    /// row in Realm. Passcode, LocalPasscodeEnabled, CurrentOrgId and TestSettingsModel are local
    /// only.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Account : RealmObject
    {
        public int Id { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PhoneNumber { get; set; }

        public string Token { get; set; }

        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string DeviceNotificationToken { get; set; }

        public int SystemTypeId { get; set; }

        public int AccountTypeId { get; set; }

        public bool IsSafetyCoach { get; set; }

        public bool IsOptimizedSyncEnabled { get; set; }

        public bool HasAgreedToTerms { get; set; }

        public bool MfaIsRequired { get; set; }

        public bool PasswordChangeRequired { get; set; }

        public bool OperationSuccessful { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Written in the same Realm transaction that stores a sync payload, together with
        /// LastSyncedOn, so a rolled-back write leaves both at their previous values.
        /// </summary>
        public string SyncValidationId { get; set; }

        public DateTime? LastSyncedOn { get; set; }

        public string Passcode { get; set; }

        public bool LocalPasscodeEnabled { get; set; }

        public int? CurrentOrgId { get; set; }

        public TestSettingsModel TestSettingsModel { get; set; }
    }
}
