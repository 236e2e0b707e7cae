/*
 * Backs a Revit form for creating a data exchange: it offers a view, a filter (none, category,
 * selection or, behind a feature flag, visibility filter), a rooms option and a Revit link option,
 * and shows a thumbnail preview with an element count. Each rebuild in GetInputFieldsCoreAsync
 * reads the form's current fields, and HandleInputUpdatedCoreAsync writes user changes back into
 * those fields. The static FormState carries the rooms choice, the filter mode and the filter
 * selections over to the next instance, which restores them in its constructor. The thumbnail is
 * regenerated only when a hash of the inputs that shape it changes, or when selection mode is
 * active.
 */
using Autodesk.DataExchange.UI.CustomForm;
using Autodesk.DataExchange.UI.CustomForm.Descriptors;
using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using BaseRevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace RevitConnector.CustomForm
{
    /// <summary>
    /// Holds the selections as fields, so each rebuild of the inputs reflects the latest updates.
    /// Callers read the results through the Get methods and ExportRooms.
    /// </summary>
    internal class CreateExchangeForm : BaseCustomForm
    {
        private bool exportRooms;
        private readonly ICustomFormDataSource dataSource;
        /// <summary>
        /// Acts as a one-shot flag shared by all instances. When it is 1, the next rebuild clears
        /// the chosen view so that the document's active view is picked again. Interlocked.Exchange
        /// resets it to 0, so only one rebuild acts on each setting.
        /// </summary>
        internal static int PendingActiveViewSync = 0;
        private string selectedViewId = string.Empty;
        private string selectedFilterBy = FilterBy.None;
        private List<string> selectedCategoryIds = new();
        private List<string> selectedVisibilityFilter = new();
        internal readonly bool IsLinkedDocumentLoaded;
        /// <summary>
        /// Holds a text key built from the view, the filter mode, the link exclusion and the
        /// selected ids. A change in this key triggers a new thumbnail.
        /// </summary>
        private string imageHash = string.Empty;
        private string thumbnailPath = string.Empty;
        private bool isExcludeRevitLinkElements = false;
        /// <summary>
        /// Counts at or above this value add a warning that the exchange may take minutes to
        /// create.
        /// </summary>
        private const int elementCountThreshold = 10000;

        /// <summary>
        /// Set only when a thumbnail is generated, so it keeps the last count across rebuilds that
        /// reuse the thumbnail.
        /// </summary>
        public long ElementCount { get; set; }
        public long LinkedDocumentCount { get; set; }

        /// <summary>
        /// Built on each read, so the visibility filter option appears or disappears with the
        /// current value of FeatureFlags.EnableVisibilityFilter.
        /// </summary>
        private static List<LabeledOption> FilterOptions
        {
            get
            {
                var options = new List<LabeledOption>
                {
                    new(FilterBy.None, "None"),
                    new(FilterBy.Category, "Category"),
                    new(FilterBy.Selection, "Selection"),
                };

                if (FeatureFlags.EnableVisibilityFilter)
                {
                    options.Add(new(FilterBy.RevitVisibilityFilter, "Visibility Filter [Beta]"));
                }

                return options;
            }
        }

        /// <summary>
        /// Static, so these values outlive the form and seed the next CreateExchangeForm. The view
        /// and the link exclusion are not stored here and start fresh on each new form.
        /// </summary>
        private static class FormState
        {
            public static bool ExportRooms = false;
            public static string FilterStrategy = FilterBy.None;
            public static List<string> SelectedCategories = new();
            public static List<string> SelectedVisibilityFilter = new();
        }

        private static class FilterBy
        {
            internal const string None = "filter-by-none";
            internal const string Category = "filter-by-category";
            internal const string Selection = "filter-by-selection";
            internal const string RevitVisibilityFilter = "filter-by-revit-visibility-filter";
        }

        private static class InputFieldId
        {
            internal const string ExcludeRevitLinkElements = "exclude-revit-link-elements";
            internal const string ExportSelector = "export-selector";
            internal const string ViewSelector = "view-selector";
            internal const string FilterSelector = "filter-selector";
            internal const string CategorySelector = "category-selector";
            internal const string VisibilityFilter = "visibility-filter";
            internal const string NumberOfElements = "number-of-elements";
            internal const string ThumbnailViewer = "thumbnail-viewer";
            internal const string ElementsExceedAlert = "elements-exceed-alert";
            internal const string LinkedDocumentNotSupported = "linked-document-not-supported";
        }

        #region Public Methods

        /// <summary>
        /// The linked-document check runs once here and is fixed for the form's lifetime. Saved
        /// category or visibility filter ids are restored only when the saved mode uses them. The
        /// ToList copies keep later edits to either list from reaching the other.
        /// </summary>
        internal CreateExchangeForm(string formId, ICustomFormDataSource dataSource) : base(formId)
        {
            this.dataSource = dataSource;
            IsLinkedDocumentLoaded = dataSource.IsLinkedDocumentLoaded();
            exportRooms = FormState.ExportRooms;
            selectedFilterBy = FormState.FilterStrategy;

            if (selectedFilterBy == FilterBy.Category)
            {
                selectedCategoryIds = FormState.SelectedCategories.ToList();
            }
            if (selectedFilterBy == FilterBy.RevitVisibilityFilter)
            {
                selectedVisibilityFilter = FormState.SelectedVisibilityFilter.ToList();
            }
        }

        /// <summary>
        /// Maps the internal filter id to a plain name, and any unknown id falls back to "None".
        /// </summary>
        internal string GetSelectedFilter() => selectedFilterBy switch
        {
            FilterBy.Category => "Category",
            FilterBy.Selection => "Selection",
            FilterBy.RevitVisibilityFilter => "RevitVisibilityFilter",
            _ => "None"
        };

        internal string GetSelectedViewId() => selectedViewId;

        internal bool GetIsExcludeRevitLinks() => isExcludeRevitLinkElements;

        internal IEnumerable<string> GetSelectedCategoryIds() => selectedCategoryIds;

        internal IEnumerable<string> GetSelectedVisibilityFilter() => selectedVisibilityFilter;

        /// <summary>
        /// Skips ids that do not parse as numbers. For example, ["12", "abc"] yields [12].
        /// </summary>
        internal IEnumerable<long> GetSelectedVisibilityFilterIds() =>
            selectedVisibilityFilter.Where(id => long.TryParse(id, out _)).Select(id => long.Parse(id));

        internal bool ExportRooms => exportRooms;
        /// <summary>
        /// The form can be committed once a view is chosen; the filter selections are not checked.
        /// </summary>
        public override bool IsReadyToCommit => AllInputsSatisfied();

        private bool Is3DView(string viewId)
        {
            // Returns false when there is no document or no view id, so an empty selection never
            // counts as a 3D view.
            var document = dataSource.CurrentDocument;
            if (document == null || string.IsNullOrEmpty(viewId))
            {
                return false;
            }

            var view = document.GetView(long.Parse(viewId));
            return view?.ViewType == RevitConnector.RevitAPI.Enums.RevitViewType.ThreeD;
        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Builds the inputs: the view (the active one after a view activation), the filter and its categories or
        /// visibility filters, rooms and Revit links, and the thumbnail of what will be exported with its element count.
        /// </summary>
        protected override Task<IEnumerable<IInputDescriptor>> GetInputFieldsCoreAsync()
        {
            // Drops browser and legend views, then sorts by type priority and then by name, so 3D
            // views come first and sheets and schedules come last before the dictionary feeds the
            // view options.
            var views = dataSource.GetAllViews()
                .Where(view => !ExcludedViewTypes.Contains(view.Value.Item1))
                .OrderBy(view => GetViewTypeSortPriority(view.Value.Item1))
                .ThenBy(view => view.Value.Item2)
                .ToDictionary(view => view.Key, view => view.Value);

            // When the flag was set, the chosen view is cleared here so that ValidateAndSelectView
            // falls back to the active view.
            if (System.Threading.Interlocked.Exchange(ref PendingActiveViewSync, 0) == 1)
            {
                selectedViewId = string.Empty;
            }

            // Runs before any input is built, because the filters, the thumbnail and the 3D check
            // all depend on the final view id.
            selectedViewId = ValidateAndSelectView(selectedViewId, views);
            bool is3DView = Is3DView(selectedViewId);

            var inputs = new List<IInputDescriptor>
            {
                new SelectorDescriptor(InputFieldId.ViewSelector)
                {
                    Title = "View",
                    Required = true,
                    Description = "Select the view whose elements the exchange holds",
                    Selected = new List<string> { selectedViewId },
                    Options = views.Select(view => new LabeledOption(view.Key, view.Value.Item2) { Tooltip = view.Value.Item1 }).ToList()
                },
                new SelectorDescriptor(InputFieldId.FilterSelector)
                {
                    Title = "Filter",
                    Required = true,
                    Selected = new List<string> { selectedFilterBy },
                    Options = FilterOptions
                }
            };

            // Only the detail selector for the current mode is added. A mode change therefore
            // takes effect when the handler stores the new mode and the inputs are rebuilt.
            if (selectedFilterBy == FilterBy.Category)
            {
                inputs.Add(GenerateCategorySelector());
            }
            else if (selectedFilterBy == FilterBy.RevitVisibilityFilter)
            {
                inputs.Add(GenerateRevitVisibilityFilterSelector());
            }

            inputs.Add(new CheckboxDescriptor(InputFieldId.ExportSelector) { Title = "Export rooms", Checked = exportRooms });

            // The link count is taken only when links are loaded, and otherwise stays 0.
            int linkedDocumentCount = IsLinkedDocumentLoaded ? GetLinkedDocumentCount() : 0;
            if (IsLinkedDocumentLoaded)
            {
                inputs.Add(new CheckboxDescriptor(InputFieldId.ExcludeRevitLinkElements) { Title = "Exclude Revit link elements", Checked = isExcludeRevitLinkElements });
                // Outside a 3D view, link elements are not exported, so the warning shows unless
                // the user has already excluded them.
                if (!is3DView && !isExcludeRevitLinkElements)
                {
                    inputs.Add(new AlertDescriptor(InputFieldId.LinkedDocumentNotSupported)
                    {
                        Severity = Severity.Warning,
                        Text = "Elements of linked documents are exported from 3D views only."
                    });
                }
            }

            // Selection mode always regenerates the thumbnail because the hash holds no selection
            // content. An empty path means no thumbnail has been made yet. Otherwise the previous
            // file and count are reused.
            string previousHash = imageHash;
            UpdateThumbnailImageHash();
            if (imageHash != previousHash || selectedFilterBy == FilterBy.Selection || string.IsNullOrEmpty(thumbnailPath))
            {
                thumbnailPath = dataSource.GenerateThumbnail(selectedViewId, selectedCategoryIds, GetSelectedVisibilityFilterIds(),
                    GetThumbnailFilterMode(), isExcludeRevitLinkElements, out long elementCount);
                ElementCount = elementCount;
            }

            // Linked documents count toward the exchange only in a 3D view with links included,
            // matching the rule used in FormatElementCountText.
            LinkedDocumentCount = is3DView && !isExcludeRevitLinkElements ? linkedDocumentCount : 0;
            inputs.Add(new ImageDescriptor(InputFieldId.ThumbnailViewer) { Title = "Preview" });
            inputs.Add(new TextDescriptor(InputFieldId.NumberOfElements)
            {
                Title = "Exchange content",
                Text = FormatElementCountText(ElementCount, isExcludeRevitLinkElements, linkedDocumentCount, is3DView, exportRooms ? GetRoomCount() : 0)
            });

            // For example, 12345 elements passes the 10000 threshold and shows "12,345" in the
            // current culture's number format.
            if (ElementCount >= elementCountThreshold)
            {
                inputs.Add(new AlertDescriptor(InputFieldId.ElementsExceedAlert)
                {
                    Severity = Severity.Warning,
                    Text = $"This exchange contains {ElementCount:N0} elements and may take a few minutes to create."
                });
            }

            return Task.FromResult<IEnumerable<IInputDescriptor>>(inputs);
        }

        protected override Task<CustomInputContent> GetInputContentCoreAsync(string inputId)
        {
            // Only the thumbnail input has content. Any other id, or a path whose file is missing,
            // returns an empty Null content.
            if (inputId == InputFieldId.ThumbnailViewer
                && !string.IsNullOrEmpty(thumbnailPath)
                && System.IO.File.Exists(thumbnailPath))
            {
                var bytes = System.IO.File.ReadAllBytes(thumbnailPath);
                return Task.FromResult(new CustomInputContent(MimeType.Png, bytes));
            }
            return Task.FromResult(new CustomInputContent(MimeType.Null, null));
        }

        protected override Task<bool> HandleInputUpdatedCoreAsync(IInputDescriptor updatedInput)
        {
            // Rooms, the filter mode and the filter selections are mirrored into FormState for the
            // next form. The view and the link exclusion stay local to this instance. Unknown ids
            // are ignored, and the method always reports success.
            switch (updatedInput.Id)
            {
                case InputFieldId.ExportSelector:
                    var exportRoomsSelector = updatedInput as CheckboxDescriptor;
                    // A missing or non-checkbox input reads as unchecked.
                    exportRooms = exportRoomsSelector?.Checked ?? false;
                    FormState.ExportRooms = exportRooms;
                    break;

                case InputFieldId.ViewSelector:
                    var viewSelector = updatedInput as SelectorDescriptor;
                    selectedViewId = viewSelector?.Selected.FirstOrDefault() ?? string.Empty;
                    break;

                case InputFieldId.FilterSelector:
                    var filterSelector = updatedInput as SelectorDescriptor;
                    // An empty selection falls back to no filter.
                    selectedFilterBy = filterSelector?.Selected.FirstOrDefault() ?? FilterBy.None;
                    FormState.FilterStrategy = selectedFilterBy;
                    break;

                case InputFieldId.CategorySelector:
                    var categorySelector = updatedInput as SelectorDescriptor;
                    // FormState gets its own copy, so later changes to this list do not alter the
                    // saved state.
                    selectedCategoryIds = categorySelector?.Selected.ToList() ?? new List<string>();
                    FormState.SelectedCategories = selectedCategoryIds.ToList();
                    break;

                case InputFieldId.VisibilityFilter:
                    var visibilityFilter = updatedInput as SelectorDescriptor;
                    selectedVisibilityFilter = visibilityFilter?.Selected.ToList() ?? new List<string>();
                    FormState.SelectedVisibilityFilter = selectedVisibilityFilter.ToList();
                    break;

                case InputFieldId.ExcludeRevitLinkElements:
                    var excludeRevitLinkElements = updatedInput as CheckboxDescriptor;
                    isExcludeRevitLinkElements = excludeRevitLinkElements?.Checked ?? false;
                    break;

                default:
                    break;
            }

            return Task.FromResult(true);
        }

        protected override Task HandleFormSubmissionCoreAsync(bool commit)
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the view is checked, so an empty category or visibility filter list still allows
        /// commit.
        /// </summary>
        private bool AllInputsSatisfied() => !string.IsNullOrEmpty(selectedViewId);

        private SelectorDescriptor GenerateCategorySelector()
        {
            // Categories depend on the chosen view and on whether link elements are excluded, so
            // this list is rebuilt on every rebuild.
            var options = dataSource.GetAll3DCategories(selectedViewId, isExcludeRevitLinkElements)
                .Select(i => new LabeledOption(i.Key, i.Value))
                .ToList();

            var categorySelector = new SelectorDescriptor(InputFieldId.CategorySelector)
            {
                Title = "Category",
                Required = true,
                Description = "Select one or more categories to filter by",
                Tooltip = "Select one or more categories to filter by",
                Multiple = true,
                Selected = selectedCategoryIds,
                Options = options
            };
            return categorySelector;
        }

        private SelectorDescriptor GenerateRevitVisibilityFilterSelector()
        {
            // Option keys are the filter element ids as text. GetSelectedVisibilityFilterIds
            // parses these keys back into numbers.
            var options = dataSource.GetRevitVisibilityFilter(selectedViewId)
                .Select(i => new LabeledOption(i.ElementId.ToString(), i.Name))
                .ToList();

            var visibilityFilterSelector = new SelectorDescriptor(InputFieldId.VisibilityFilter)
            {
                Title = "Visibility Filter",
                Required = true,
                Description = "Select one or more visibility filters to apply",
                Tooltip = "Select one or more visibility filters to apply",
                Multiple = true,
                Selected = selectedVisibilityFilter,
                Options = options,
            };
            return visibilityFilterSelector;
        }

        private ThumbnailFilterMode GetThumbnailFilterMode() => selectedFilterBy switch
        {
            FilterBy.Category => ThumbnailFilterMode.Category,
            FilterBy.Selection => ThumbnailFilterMode.Selection,
            FilterBy.RevitVisibilityFilter => ThumbnailFilterMode.RevitVisibilityFilter,
            _ => ThumbnailFilterMode.None,
        };

        /// <summary>
        /// Both id lists are appended whatever the mode, and the mode itself is in the key, so a
        /// mode switch always changes it. For example, view 12 with category 34 gives "12,
        /// filter-by-category, False, 34".
        /// </summary>
        private void UpdateThumbnailImageHash()
        {
            var hashParts = new List<string>
                {
                    selectedViewId,
                    selectedFilterBy,                    
                    isExcludeRevitLinkElements.ToString()
                };
            hashParts.AddRange(selectedCategoryIds);
            hashParts.AddRange(selectedVisibilityFilter);
            imageHash = string.Join(", ", hashParts);
        }

        private string ValidateAndSelectView(string desiredViewId, Dictionary<string, (string, string)> availableViews)
        {
            // With no prior choice, the document's active view is tried first.
            if (string.IsNullOrEmpty(desiredViewId))
            {
                desiredViewId = dataSource.CurrentDocument?.ActiveView?.Id?.ToString() ?? string.Empty;
            }

            // A stored id that is no longer among the listed views, such as an excluded or removed
            // view, is replaced.
            if (!string.IsNullOrEmpty(desiredViewId) && availableViews.ContainsKey(desiredViewId))
            {
                return desiredViewId;
            }

            // Return first available view
            return availableViews.Count > 0 ? availableViews.First().Key : string.Empty;
        }

        /// <summary>
        /// Counts room instances with an area above zero, so rooms without area are left out. Any
        /// exception, such as a missing document, yields 0.
        /// </summary>
        private long GetRoomCount()
        {
            try
            {
                return new FilteredElementCollector(dataSource.CurrentDocument.GetNativeElement<Document>())
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .WhereElementIsNotElementType()
                    .Where(r => r is Room room && room.Area > 0)
                    .LongCount();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts link instances whose link type is loaded. Two instances of the same link each
        /// count, and any exception yields 0.
        /// </summary>
        private int GetLinkedDocumentCount()
        {
            try
            {
                int count = 0;
                foreach (RevitLinkInstance linkInstance in new FilteredElementCollector(dataSource.CurrentDocument.GetNativeElement<Document>())
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>())
                {
                    if (RevitLinkType.IsLoaded(dataSource.CurrentDocument.GetNativeElement<Document>(), linkInstance.GetTypeId()))
                        count++;
                }
                return count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlisted types get 999, which places them after elevations and before sheets at 1000 and
        /// schedules at 1001.
        /// </summary>
        private int GetViewTypeSortPriority(string viewType) => viewType switch
        {
            "ThreeD" => 0,
            "FloorPlan" => 1,
            "Section" => 2,
            "Elevation" => 3,
            "DrawingSheet" => 1000,
            "Schedule" => 1001,
            _ => 999
        };

        private static readonly string[] ExcludedViewTypes = ["SystemBrowser", "Legend", "ProjectBrowser"];

        /// <summary>
        /// Joins up to three parts with " • ", each in singular or plural form. For example, 1
        /// element, 3 rooms and 2 visible links give "1 element • 3 rooms • 2 linked documents". A
        /// zero room count is omitted, and links appear only in a 3D view with links included.
        /// </summary>
        private string FormatElementCountText(long elementCount, bool isExcludeRevitLinkElements, int linkedDocumentCount, bool is3DView, long roomCount = 0)
        {
            string elementWord = elementCount == 1 ? "element" : "elements";
            string elementText = $"{elementCount.ToString("N0")} {elementWord}";

            List<string> textParts = new() { elementText };

            if (roomCount > 0)
            {
                string roomWord = roomCount == 1 ? "room" : "rooms";
                textParts.Add($"{roomCount.ToString("N0")} {roomWord}");
            }
            
            if (linkedDocumentCount > 0
                && is3DView
                && !isExcludeRevitLinkElements)
            {
                string linkedDocWord = linkedDocumentCount == 1 ? "linked document" : "linked documents";
                textParts.Add($"{linkedDocumentCount.ToString("N0")} {linkedDocWord}");
            }

            return string.Join(" • ", textParts);
        }
        #endregion
    }
}
