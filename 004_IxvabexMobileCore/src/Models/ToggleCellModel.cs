/*
 * Named selectable item that records its source as a Type plus an integer id.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;

    public class ToggleCellModel
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public Type SourceType { get; set; }
        public int SourceId { get; set; }
    }
}
