/*
 * Wraps only a list of TrialDataModel trials, null until assigned.
 */
using Ixvabex.Mobile.Core.Entities;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Models.TestData
{
    public class MultipleObjectTrackingTestData
    {
        public List<TrialDataModel> Trials { get; set; }
    }
}
