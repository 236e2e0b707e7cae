/*
 * Carries the advanced create choices taken from the create form: filter type, link and room
 * flags, element and link counts, and the selected view, category and visibility-filter ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace RevitConnector.UI
{
    internal class AdvancedCreateOptions
    {
        internal FilterType SelectedFilter { get; set; }
        internal bool IsRvtLinked { get; set; }
        internal bool ExcludeRvtLink { get; set; }
        internal bool ExportRooms { get; set; }
        internal long ElementCount { get; set; }
        internal long LinkedDocumentCount { get; set; }
        /// <summary>
        /// Defaults are empty rather than null, so readers can enumerate directly.
        /// </summary>
        internal string SelectedViewId { get; set; } = string.Empty;
        internal IEnumerable<string> SelectedCategoryIds { get; set; } = Enumerable.Empty<string>();
        internal IEnumerable<long> SelectedVisibilityFilter { get; set; } = Enumerable.Empty<long>();
    }
}
