/*
 * Groups a Key with an optional Date and optional minimum and maximum date bounds.
 */
using System;

namespace Ixvabex.Mobile.Core.Models
{
    public class DatePickerRequestObject
    {
        public string Key { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? MaximumDate { get; set; }
    }
}
