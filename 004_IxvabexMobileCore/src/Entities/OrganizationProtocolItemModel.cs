namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// Plain copy of an OrganizationProtocolItem's measure and survey references.
    /// </summary>
    public class OrganizationProtocolItemModel
    {
        public int OrganizationProtocolItemId { get; set; }

        public int RegulationMeasureId { get; set; }

        public int RegulationMeasureOrder { get; set; }

        public int? OrganizationSurveyId { get; set; }
    }
}
