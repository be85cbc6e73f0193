/*
 * Observable symptom rating made of a fixed Id, a Score that notifies bindings, and an optional
 * language code. Name and ScoreDisplay are worked out from Id and Score. Both, like LanguageCode,
 * are [JsonIgnore], so JSON carries only Id and Score.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.Entities
{
    public class Symptom : MvxNotifyPropertyChanged
    {
        private int _score;

        public int Id { get; set; }

        [JsonIgnore]
        public string Name
        {
            get
            {
                // Ids 1 to 22 have English names; any other id, including 0, gives null.
                switch (Id)
                {
                    case 1: return "Headache";
                    case 2: return "\"Pressure in head\"";
                    case 3: return "Neck Pain";
                    case 4: return "Nausea or vomiting";
                    case 5: return "Dizziness";
                    case 6: return "Blurred vision";
                    case 7: return "Balance problems";
                    case 8: return "Sensitivity to light";
                    case 9: return "Sensitivity to noise";
                    case 10: return "Feeling slowed down";
                    case 11: return "Feeling like \"in a fog\"";
                    case 12: return "\"Don't feel right\"";
                    case 13: return "Difficulty concentrating";
                    case 14: return "Difficulty remembering";
                    case 15: return "Fatigue or low energy";
                    case 16: return "Confusion";
                    case 17: return "Drowsiness";
                    case 18: return "Trouble falling asleep";
                    case 19: return "More emotional";
                    case 20: return "Irritability";
                    case 21: return "Sadness";
                    case 22: return "Nervous or Anxious";
                    default: return null;
                }
            }
        }

        public int Score
        {
            get => _score;
            set
            {
                // SetProperty notifies Score changes. ScoreDisplay is raised after it on every
                // assignment, even when the value is unchanged, because its text depends on Score.
                SetProperty(ref _score, value);
                RaisePropertyChanged("ScoreDisplay");
            }
        }

        [JsonIgnore]
        public string ScoreDisplay => Score == 0 ? "None" : Score.ToString();

        public Symptom(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Keeps the language the symptom was rated in; Name stays English.
        /// </summary>
        public Symptom(int id, string languageCode) : this(id)
        {
            LanguageCode = languageCode;
        }

        [JsonIgnore]
        public string LanguageCode { get; set; }
    }
}
