/*
 * Bundles a builder model with the lists of measures, protocols and groups available to choose
 * from.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System.Collections.Generic;
    using Ixvabex.Mobile.Core.Entities;

    public class TestAndCodeBuilderJsonModel
    {
        public TestAndCodeBuilderModel TestAndCodeBuilder { get; set; }
        public List<RegulationMeasure> AvailableMeasures { get; set; }
        public List<OrganizationProtocol> AvailableProtocols { get; set; }
        public List<Group> AvailableGroups { get; set; }
    }
}
