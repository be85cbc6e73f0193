/*
 * Two MvvmCross messenger messages. One carries a UTC time that is fixed at construction. The
 * other carries a list of profile ids that subscribers can replace.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Plugin.Messenger;

namespace Ixvabex.Mobile.Core.Utils.MessengerModels
{
    public class SyncMessage : MvxMessage
    {
        public DateTime SyncTimeUtc { get; private set; }

        public SyncMessage(object sender, DateTime syncTimeUtc) : base(sender)
        {
            SyncTimeUtc = syncTimeUtc;
        }
    }

    public class SyncUpdateProfilesMessage : MvxMessage
    {
        /// <summary>
        /// The constructor stores the caller's list reference, so later changes to that list show
        /// through this property.
        /// </summary>
        public List<int> ProfileIds { get; set; }

        public SyncUpdateProfilesMessage(object sender, List<int> profileIds) : base(sender)
        {
            ProfileIds = profileIds;
        }
    }
}
