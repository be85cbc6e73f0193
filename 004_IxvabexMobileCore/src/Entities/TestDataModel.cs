using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// The test being taken (App.CurrentTest): the trial data gathered so far and the fields the
    /// stored ProfileTest is made from. Not stored in Realm.
    /// </summary>
    public class TestDataModel
    {
        public int Id { get; set; }

        public int ProfileId { get; set; }

        /// <summary>
        /// Null until the test is first saved; then the saved ProfileTest's UniqueId, so later
        /// measures add to the same test.
        /// </summary>
        public string UniqueId { get; set; }

        public bool IsEvent { get; set; }

        public int? OrganizationProtocolId { get; set; }

        public int? SessionTypeId { get; set; }

        public string Name { get; set; }

        public string Symptoms { get; set; }

        public List<TrialDataModel> TrialDataList { get; set; } = new List<TrialDataModel>();

        /// <summary>
        /// Takes over the saved test's identity and fields.
        /// </summary>
        public void UpdateProperties(ProfileTest profileTest)
        {
            Id = profileTest.Id;
            ProfileId = profileTest.ProfileId;
            UniqueId = profileTest.UniqueId;
            IsEvent = profileTest.IsNonBaseline;
            OrganizationProtocolId = profileTest.OrganizationProtocolId;
            SessionTypeId = profileTest.SessionTypeId;
            Name = profileTest.Name;
            Symptoms = profileTest.Symptoms;
            TrialDataList = profileTest.TrialDataList;
        }
    }
}
