/*
 * Root of the session tree: holds the measure repeaters for one profile test, plus the profile
 * gender and age that the repeaters pass to normative checks. Navigation walks the repeaters in
 * list order, so the first unfinished sequence is always served before later ones.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using Ixvabex.Common.Libraries.Helpers;
    using Ixvabex.Mobile.Core.Entities;
    using Ixvabex.Mobile.Core.Enums;
    using Ixvabex.Mobile.Core.Extensions;
    using System.Collections.Generic;
    using System.Linq;
    using MvvmCross;
    using Ixvabex.Mobile.Core.Services;
    using Newtonsoft.Json;

    public class ExpSessionProfileTestBlueprint : IProfileTestBlueprint
    {
        public List<ExpSessionMeasureRepeater> MeasureRepeaters { get; } = new List<ExpSessionMeasureRepeater>();
        public bool IsEvent { get; set; }
        public bool IsAssessment { get; set; }
        public string ProfileGender { get; set; }
        public int ProfileAge { get; set; }
        public TestDataModel TestData { get; set; }

        public IMeasureBlueprint GetNextMeasureBlueprint()
        {
            // Returns null when every sequence is complete, or when the first unfinished one has
            // no incomplete measure in its list.
            var firstSequence = MeasureRepeaters.FirstOrDefault(x => !x.IsSequenceComplete());
            var firstMeasure = firstSequence?.Measures.FirstOrDefault(x => !x.IsComplete);
            return firstMeasure;
        }

        public bool IsTestingComplete()
        {
            return MeasureRepeaters.All(x => x.IsSequenceComplete());
        }

        public IEnumerable<IMeasureBlueprint> GetMeasures()
        {
            return MeasureRepeaters.SelectMany(x => x.GetMeasures());
        }

        public string GetJson()
        {
            // Children keep Parent back-references to this object, so loop handling is set to
            // Ignore to keep those cycles from failing serialization.
            return JsonConvert.SerializeObject(this,
                Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}
