using Realms;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// A test of a protocol; registered with Realm and cleared with the synced data, nothing reads
    /// its fields.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ProtocolTest : RealmObject
    {
    }
}
