/*
 * Plain data holders for profile list rows. One wraps a Profile entity; the other is a flat id,
 * name and birth date model, extended with the same status fields for lists that carry no entity.
 */
using Ixvabex.Mobile.Core.Entities;
using System;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public class ProfileCellModel
    {
        public Profile Profile { get; set; }
        public bool HasScheduledTest { get; set; }
        public bool HasMissedTest { get; set; }
        public bool HasFailedTest { get; set; }
        public bool HasPassedTest { get; set; }
        /// <summary>
        /// Filled by SetDemandFlag: it is empty when no flag applies and lowercased on Android.
        /// </summary>
        public string FlagImageName { get; set; }
        public DateTime? LastTestDate { get; set; }
        public string LastScreeningText { get; set; }
        public bool HasOpenEvent { get; set; }
    }

    public class ProfileListModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? BirthDate { get; set; }
    }

    /// <summary>
    /// Repeats ProfileCellModel's status fields on top of the flat model and adds
    /// HasOpenAssignedCode.
    /// </summary>
    public class ProfileListWithStatusModel : ProfileListModel
    {
        public bool HasScheduledTest { get; set; }
        public bool HasMissedTest { get; set; }
        public bool HasFailedTest { get; set; }
        public bool HasPassedTest { get; set; }
        public string FlagImageName { get; set; }
        public DateTime? LastTestDate { get; set; }
        public string LastScreeningText { get; set; }
        public bool HasOpenEvent { get; set; }
        public bool HasOpenAssignedCode { get; set; }
    }
}
