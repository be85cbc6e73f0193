/*
 * Holds symptom questionnaire results and turns a raw container into one ready for display.
 * FillOutContainer keeps only symptoms with a positive score, gives each a score string and a name
 * from GetSymptomName, and fills Score and Total from the filtered list when the input lacks them.
 * Name and ScoreDisplay are JsonIgnore, so they exist only in memory and never round-trip through
 * JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.TestData
{
    public class SymptomsContainer
    {
        [JsonProperty(PropertyName = "total")]
        public int? Total { get; set; }
        
        [JsonProperty(PropertyName = "score")]
        public int? Score { get; set; }
        
        [JsonProperty(PropertyName = "symptoms")]
        public List<Symptom> Symptoms { get; set; }
        
        [JsonProperty(PropertyName = "skipped")]
        public bool? Skipped { get; set; }
    }

    public class Symptom
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        /// <summary>
        /// Not serialized; FillOutContainer sets it through GetSymptomName, and it can be null for
        /// an unknown id.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "score")]
        public int Score { get; set; }
        [JsonIgnore]
        public string ScoreDisplay { get; set; }
    }

    public static class SymptomExtensions
    {
        /// <summary>
        /// Returns a new container built from new Symptom objects, so the input is not changed.
        /// Symptoms must not be null, because Where throws ArgumentNullException on a null source.
        /// Example: scores id 1 = 2, id 5 = 0 and id 8 = 3, with Score and Total null, give two
        /// symptoms, Score 5 and Total 2. A supplied Score or Total is copied as is, even if it
        /// disagrees with the filtered list.
        /// </summary>
        public static SymptomsContainer FillOutContainer(this SymptomsContainer symptoms)
        {
            var symptomsList = symptoms.Symptoms.Where(i => i.Score > 0).Select(s => new Symptom
            {
                Id = s.Id,
                Score = s.Score,
                ScoreDisplay= s.Score.ToString(),
                Name = GetSymptomName(s.Id)
            }).ToList();

            return new SymptomsContainer
            {
                Symptoms = symptomsList,
                Score = symptoms.Score ?? symptomsList.Sum(s=> s.Score),
                Total = symptoms.Total ?? symptomsList.Count,
                Skipped = symptoms.Skipped
            };
        }

        /// <summary>
        /// Maps ids 1 to 22 to fixed English labels. Any other id, including 0 or a negative value,
        /// returns null.
        /// </summary>
        public static string GetSymptomName(int id)
        {
            switch (id)
            {
                case 1:
                    return "Headache";
                case 2:
                    return "\"Pressure in head\"";
                case 3:
                    return "Neck Pain";
                case 4:
                    return "Nausea or vomiting";
                case 5:
                    return "Dizziness";
                case 6:
                    return "Blurred vision";
                case 7:
                    return "Balance problems";
                case 8:
                    return "Sensitivity to light";
                case 9:
                    return "Sensitivity to noise";
                case 10:
                    return "Feeling slowed down";
                case 11:
                    return "Feeling like \"in a fog\"";
                case 12:
                    return "\"Don't feel right\"";
                case 13:
                    return "Difficulty concentrating";
                case 14:
                    return "Difficulty remembering";
                case 15:
                    return "Fatigue or low energy";
                case 16:
                    return "Confusion";
                case 17:
                    return "Drowsiness";
                case 18:
                    return "Trouble falling asleep";
                case 19:
                    return "More emotional";
                case 20:
                    return "Irritability";
                case 21:
                    return "Sadness";
                case 22:
                    return "Nervous or Anxious";
                default:
                    return null;
            }
        }
    }
}
