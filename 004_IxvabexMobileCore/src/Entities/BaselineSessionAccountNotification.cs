/*
 * Data entity for one account's notification setting of one communication type on a baseline
 * session; Id and BaselineSessionId may be null.
 */
using Realms;

namespace Ixvabex.Mobile.Core.Entities
{
    public class BaselineSessionAccountNotification
    {
        public int? Id { get; set; }

        public int? BaselineSessionId { get; set; }

        public int AccountId { get; set; }

        public int CommunicationTypeId { get; set; }

        public bool IsEnabled { get; set; }
    }
}
