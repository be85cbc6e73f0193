/*
 * Holds the list of trials recorded for a reaction test.
 */
using Ixvabex.Mobile.Core.Entities;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Models.TestData
{
    public class ReactionTestData
    {
        public List<TrialDataModel> Trials { get; set; }
    }
}
