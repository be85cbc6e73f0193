using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    /// <summary>
    /// This is used for the new manage profile UI, to present the model in JSON with only the
    /// needed bits of data
    /// </summary>
    public class ManageProfileModel
    {
        public ManageProfileProfile Profile { get; set; }

        public bool IsNewProfile { get; set; }

        public int? CreatedInGroupId { get; set; }

        public bool IsAccountCreationEnabled { get; set; }

        public List<NonRealmGroupModel> Groups { get; set; }

        public List<NonRealmOrganizationProtocolModel> Protocols { get; set; }
    }

    /// <summary>
    /// Plain group copy that is not tied to the database, so it can be held and serialised freely.
    /// </summary>
    public class NonRealmGroupModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public int OrganizationId { get; set; }
        public int ProfileCount { get; set; }
    }

    /// <summary>
    /// Plain protocol copy that is not tied to the database, used for the profile screen's protocol
    /// list.
    /// </summary>
    public class NonRealmOrganizationProtocolModel
    {
        public int OrganizationProtocolId { get; set; }
        public string Name { get; set; }
        public int OrganizationId { get; set; }
    }
}
