/*
 * Serializable record that pairs an organization survey item id with a list of integer correct
 * answers and an optional decimal minimum flag temperature, each under its DataMember name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Common.Libraries.Helpers
{
    [DataContract(Name = "covid_correct_response_item")]
    public class CovidCorrectResponseItem
    {
        [DataMember(Name = "organization_survey_item_id")]
        public int OrganizationSurveyItemId { get; set; }

        [DataMember(Name = "correct_answers")]
        public List<int> CorrectAnswers { get; set; }

        [DataMember(Name = "covid_minimum_flag_temperature")]
        public decimal? CovidMinimumFlagTemperature { get; set; }
    }
}
