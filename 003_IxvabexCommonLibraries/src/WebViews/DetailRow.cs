/*
 * Holds one key and value row with an optional test number and flag. The constructor sets every
 * property except ValueDescription, which stays null until assigned, and IsFlagged is false unless
 * passed.
 */
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Common.Libraries.WebViews {
	public class DetailRow {
        public DetailRow(string key, string value, int? testNumber, bool isFlagged = false) {
            this.Key = key;
            this.Value = value;
            this.IsFlagged = isFlagged;
            this.TestNumber = testNumber;
        }

        public string Key { get; set; }
        public string Value { get; set; }
        public string ValueDescription { get; set; }
        public int? TestNumber { get; set; }
        public bool? IsFlagged { get; set; }

    }


}
