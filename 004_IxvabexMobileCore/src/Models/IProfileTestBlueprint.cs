/*
 * A planned profile test that hands out measures one at a time through GetNextMeasureBlueprint and
 * reports completion through IsTestingComplete.
 */
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Core.Models
{
    public interface IProfileTestBlueprint
    {
        bool IsEvent { get; set; }

        bool IsAssessment { get; set; }

        TestDataModel TestData { get; set; }

        IEnumerable<IMeasureBlueprint> GetMeasures();

        IMeasureBlueprint GetNextMeasureBlueprint();

        bool IsTestingComplete();
    }
}
