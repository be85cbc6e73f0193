/*
 * Realm-persisted test settings attached to an account, holding VomsMetronomeBpm.
 */
using Realms;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class TestSettingsModel : RealmObject
    {
        public int VomsMetronomeBpm { get; set; }
    }
}
