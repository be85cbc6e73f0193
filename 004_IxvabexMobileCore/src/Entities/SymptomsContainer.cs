/*
 * Plain holder for one symptom checklist: its total, score, symptoms, a skip flag and the
 * language.
 */
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Entities
{
    public class SymptomsContainer
    {
        public int Total { get; set; }

        public int Score { get; set; }

        public List<Symptom> Symptoms { get; set; }

        public bool Skipped { get; set; }

        public string LanguageCode { get; set; }
    }
}
