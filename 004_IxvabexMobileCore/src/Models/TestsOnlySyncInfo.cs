/*
 * Holds the profile tests received from a sync, starting as an empty list, and reports how many
 * there are.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Models
{
    public class TestsOnlySyncInfo
    {
        public List<ProfileTest> Tests { get; set; } = new List<ProfileTest>();
        private int? _totalItems;
        /// <summary>
        /// The count is cached on first read, so later changes to Tests don't change it. For
        /// example, reading with 3 tests gives 3, and after a fourth is added it still gives 3.
        /// </summary>
        public int TotalItems => _totalItems ?? (_totalItems = Tests.Count).Value;
    }
}
