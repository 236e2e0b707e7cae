// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB): views with their visibility state, filters, and the collector.
// A view shows every drawn element except those it hides: hidden elements and categories, the temporary hide/isolate
// mode, and applied filters that are enabled and set invisible. A collector on a view sees exactly what the view shows.
using System.Collections;
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB
{
    /// <summary>Kinds of view: a subset of the connector's RevitViewType names, with its values.</summary>
    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        DraftingView = 10,
        Legend = 11,
        Section = 117,
        Internal = 214,
    }

    public enum TemporaryViewMode
    {
        TemporaryHideIsolate,
        RevealHiddenElements,
    }

    public class View : Element
    {
        internal readonly HashSet<long> HiddenElements = new();
        internal readonly HashSet<long> HiddenCategories = new();
        internal readonly List<(long id, bool visible, bool enabled)> Filters = new();
        // Temporary hide/isolate is not part of the model: it is neither saved nor undone.
        internal readonly HashSet<long> TempHiddenElements = new(), TempHiddenCategories = new();
        internal HashSet<long> TempIsolatedElements, TempIsolatedCategories;

        internal View(Document document) : base(document) { }

        public ViewType ViewType { get; internal set; }
        public bool IsTemplate { get; internal set; }
        public bool CanBePrinted => !IsTemplate && ViewType != ViewType.Schedule && ViewType != ViewType.Internal;
        internal override bool IsDrawn => false;

        public override string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
                var p = get_Parameter(BuiltInParameter.VIEW_NAME);
                if (p != null) p.RawValue = value;
            }
        }

        // ----- elements -----

        public void HideElements(ICollection<ElementId> elementIds)
        {
            Document.AssertModifiable();
            HiddenElements.UnionWith(elementIds.Select(id => id.Value));
        }

        public void UnhideElements(ICollection<ElementId> elementIds)
        {
            Document.AssertModifiable();
            HiddenElements.ExceptWith(elementIds.Select(id => id.Value));
        }

        // ----- categories -----

        public bool CanCategoryBeHidden(ElementId categoryId)
        {
            var category = Category.GetCategory(Document, categoryId);
            return category != null && category.CategoryType is CategoryType.Model or CategoryType.Annotation;
        }

        public bool GetCategoryHidden(ElementId categoryId) => HiddenCategories.Contains(categoryId.Value);

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            Document.AssertModifiable();
            if (!CanCategoryBeHidden(categoryId))
            {
                throw new Exceptions.ArgumentException($"Category {categoryId} can't be hidden in this view.");
            }

            if (hide) HiddenCategories.Add(categoryId.Value);
            else HiddenCategories.Remove(categoryId.Value);
        }

        // ----- temporary hide/isolate -----

        public void HideCategoryTemporary(ElementId categoryId) => TempHiddenCategories.Add(categoryId.Value);

        public void IsolateCategoriesTemporary(ICollection<ElementId> categoryIds) =>
            TempIsolatedCategories = new HashSet<long>(categoryIds.Select(id => id.Value));

        public void HideElementsTemporary(ICollection<ElementId> elementIds) => TempHiddenElements.UnionWith(elementIds.Select(id => id.Value));

        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) =>
            TempIsolatedElements = new HashSet<long>(elementIds.Select(id => id.Value));

        /// <summary>
        /// This stub ignores the mode argument and answers for temporary hide/isolate alone, so
        /// asking about RevealHiddenElements gives the same result; Revit checks the mode that is
        /// passed.
        /// </summary>
        public bool IsInTemporaryViewMode(TemporaryViewMode mode) =>
            TempHiddenElements.Count + TempHiddenCategories.Count > 0 || TempIsolatedElements != null || TempIsolatedCategories != null;

        /// <summary>
        /// This stub ignores the mode argument and always clears the temporary hide and isolate
        /// state; Revit turns off only the mode that is passed.
        /// </summary>
        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            TempHiddenElements.Clear();
            TempHiddenCategories.Clear();
            TempIsolatedElements = null;
            TempIsolatedCategories = null;
        }

        // ----- filters -----

        public ICollection<ElementId> GetFilters() => Filters.Select(f => new ElementId(f.id)).ToList();

        public void AddFilter(ElementId filterId)
        {
            Document.AssertModifiable();
            if (Document.GetElement(filterId) is not FilterElement)
            {
                throw new Exceptions.ArgumentException($"Element {filterId} is not a filter.");
            }

            if (FilterIndex(filterId) < 0)
            {
                Filters.Add((filterId.Value, true, true));
            }
        }

        public void RemoveFilter(ElementId filterId)
        {
            Document.AssertModifiable();
            Filters.RemoveAll(f => f.id == filterId.Value);
        }

        public bool GetFilterVisibility(ElementId filterId) => Filters[AppliedIndex(filterId)].visible;

        /// <summary>Sets a filter's visibility, applying the filter to the view first if it isn't yet.</summary>
        public void SetFilterVisibility(ElementId filterId, bool visible)
        {
            AddFilter(filterId);
            var i = FilterIndex(filterId);
            Filters[i] = (filterId.Value, visible, Filters[i].enabled);
        }

        public bool GetIsFilterEnabled(ElementId filterId) => Filters[AppliedIndex(filterId)].enabled;

        public void SetIsFilterEnabled(ElementId filterId, bool enable)
        {
            Document.AssertModifiable();
            var i = AppliedIndex(filterId);
            Filters[i] = (filterId.Value, Filters[i].visible, enable);
        }

        private int FilterIndex(ElementId filterId) => Filters.FindIndex(f => f.id == filterId.Value);

        private int AppliedIndex(ElementId filterId)
        {
            var i = FilterIndex(filterId);
            return i >= 0 ? i : throw new Exceptions.ArgumentException($"Filter {filterId} is not applied to the view.");
        }

        /// <summary>Whether the view shows the element.</summary>
        internal bool Shows(Element e)
        {
            if (!e.IsDrawn || e.Document != Document || HiddenElements.Contains(e.Id.Value) || TempHiddenElements.Contains(e.Id.Value))
            {
                return false;
            }

            var category = (long)(e.CategoryValue ?? BuiltInCategory.INVALID);
            if (HiddenCategories.Contains(category) || TempHiddenCategories.Contains(category) ||
                TempIsolatedElements?.Contains(e.Id.Value) == false || TempIsolatedCategories?.Contains(category) == false)
            {
                return false;
            }

            return !Filters.Any(f => f.enabled && !f.visible && Document.GetElement(new ElementId(f.id)) is FilterElement filter && filter.Passes(e));
        }

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["viewType"] = ViewType.ToString();
            o["template"] = IsTemplate;
            o["hiddenElements"] = new JsonArray(HiddenElements.Select(i => (JsonNode)i).ToArray());
            o["hiddenCategories"] = new JsonArray(HiddenCategories.Select(i => (JsonNode)i).ToArray());
            o["filters"] = new JsonArray(Filters.Select(f => (JsonNode)new JsonArray(f.id, f.visible, f.enabled)).ToArray());
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            ViewType = Enum.TryParse<ViewType>((string)o["viewType"], out var t) ? t : ViewType.Undefined;
            IsTemplate = (bool?)o["template"] ?? false;
            HiddenElements.Clear();
            HiddenElements.UnionWith(Json.Ids(o["hiddenElements"]));
            HiddenCategories.Clear();
            HiddenCategories.UnionWith(Json.Ids(o["hiddenCategories"]));
            Filters.Clear();
            foreach (JsonArray f in (o["filters"] as JsonArray) ?? new JsonArray())
            {
                Filters.Add(((long)f[0], (bool)f[1], (bool)f[2]));
            }
        }
    }

    public class View3D : View
    {
        internal View3D(Document document) : base(document) { ViewType = ViewType.ThreeD; }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            document.AssertModifiable();
            if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType { ViewFamily: ViewFamily.ThreeDimensional })
            {
                throw new Exceptions.ArgumentException("The view family type is not a 3D one.");
            }

            var number = document.Elements.OfType<View3D>().Count() + 1;
            return (View3D)DocumentFile.NewView(document, typeof(View3D), ViewType.ThreeD, "3D View " + number, viewFamilyTypeId);
        }
    }

    public class ViewPlan : View
    {
        internal ViewPlan(Document document) : base(document) { }

        public Level GenLevel => Document.GetElement(LevelId) as Level;
    }

    // ----- filters that are elements -----

    public abstract class FilterElement : Element
    {
        internal FilterElement(Document document) : base(document) { }

        internal override bool IsDrawn => false;

        internal abstract bool Passes(Element element);

        internal static void CheckName(Document document, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || document.Elements.OfType<FilterElement>().Any(f => f.Name == name))
            {
                throw new Exceptions.ArgumentException($"The filter name '{name}' is empty or already used.");
            }
        }
    }

    public class SelectionFilterElement : FilterElement
    {
        private HashSet<long> _ids = new();

        internal SelectionFilterElement(Document document) : base(document) { }

        public static SelectionFilterElement Create(Document document, string name)
        {
            document.AssertModifiable();
            CheckName(document, name);
            var filter = document.Add(new SelectionFilterElement(document), null);
            filter.SetName(name);
            return filter;
        }

        public ICollection<ElementId> GetElementIds() => _ids.Select(i => new ElementId(i)).ToList();

        public void SetElementIds(ICollection<ElementId> ids)
        {
            Document.AssertModifiable();
            _ids = new HashSet<long>(ids.Select(i => i.Value));
        }

        public void AddSet(ICollection<ElementId> ids)
        {
            Document.AssertModifiable();
            _ids.UnionWith(ids.Select(i => i.Value));
        }

        internal override bool Passes(Element element) => _ids.Contains(element.Id.Value);

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["ids"] = new JsonArray(_ids.Select(i => (JsonNode)i).ToArray());
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            _ids = new HashSet<long>(Json.Ids(o["ids"]));
        }
    }

    /// <summary>A rule-based filter: elements of its categories that pass its element filter (all of them when it has none).</summary>
    public class ParameterFilterElement : FilterElement
    {
        private List<long> _categories = new();
        private ElementFilter _filter;

        internal ParameterFilterElement(Document document) : base(document) { }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            document.AssertModifiable();
            CheckName(document, name);
            var filter = document.Add(new ParameterFilterElement(document), null);
            filter.SetName(name);
            filter._categories = categories.Select(c => c.Value).Distinct().ToList();
            return filter;
        }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            var filter = Create(document, name, categories);
            filter._filter = elementFilter;
            return filter;
        }

        public ICollection<ElementId> GetCategories() => _categories.Select(c => new ElementId(c)).ToList();

        public ElementFilter GetElementFilter() => _filter;

        internal override bool Passes(Element element) =>
            element.CategoryValue is { } c && _categories.Contains((long)c) && (_filter == null || _filter.Passes(element));

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["categories"] = new JsonArray(_categories.Select(i => (JsonNode)i).ToArray());
            if (_filter is ElementCategoryFilter cf) o["filterCategory"] = cf.CategoryId.Value;
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            _categories = Json.Ids(o["categories"]);
            _filter = o["filterCategory"] is { } fc ? new ElementCategoryFilter(new ElementId((long)fc)) : null;
        }
    }

    // ----- element filters -----

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);

        public bool PassesFilter(Element element) => Passes(element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category)) { }
        public ElementCategoryFilter(ElementId categoryId) { CategoryId = categoryId; }
        public ElementId CategoryId { get; }
        internal override bool Passes(Element element) => element.CategoryValue is { } c && (long)c == CategoryId.Value;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly List<ElementId> _categoryIds;
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { _categoryIds = categoryIds.ToList(); }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categoryIds = categories.Select(c => new ElementId(c)).ToList(); }
        public ICollection<ElementId> GetCategoryIds() => _categoryIds.ToList();
        internal override bool Passes(Element element) => element.CategoryValue is { } c && _categoryIds.Any(id => id.Value == (long)c);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        internal override bool Passes(Element element) => _type.IsInstanceOfType(element);
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        private readonly List<Type> _types;
        public ElementMulticlassFilter(IList<Type> types) { _types = types.ToList(); }
        internal override bool Passes(Element element) => _types.Any(t => t.IsInstanceOfType(element));
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }
        internal override bool Passes(Element element) => _outline.Intersects(element.get_BoundingBox(null));
    }

    /// <summary>Elements of a document, or those a view shows (of the host or, with a link instance, of the linked model).</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Func<IEnumerable<Element>> _source;
        private readonly List<Func<Element, bool>> _conditions = new();

        public FilteredElementCollector(Document document)
        {
            _source = () => document.Elements;
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException($"Element {viewId} is not a view.");
            _source = () => document.Elements.Where(view.Shows);
        }

        public FilteredElementCollector(Document document, ElementId viewId, ElementId linkInstanceId)
        {
            var view = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException($"Element {viewId} is not a view.");
            var link = document.GetElement(linkInstanceId) as RevitLinkInstance ?? throw new Exceptions.ArgumentException($"Element {linkInstanceId} is not a link.");
            _source = () => view.Shows(link) && link.GetLinkDocument() is { } linked
                ? linked.Elements.Where(e => e.IsDrawn && !view.HiddenCategories.Contains((long)(e.CategoryValue ?? BuiltInCategory.INVALID)))
                : Enumerable.Empty<Element>();
        }

        public FilteredElementCollector OfClass(Type type) => AddCondition(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector WhereElementIsNotElementType() => AddCondition(e => e is not ElementType);
        public FilteredElementCollector WhereElementIsElementType() => AddCondition(e => e is ElementType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => AddCondition(filter.Passes);

        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public IList<Element> ToElements() => this.ToList();
        public Element FirstElement() => this.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => this.Count();

        /// <summary>
        /// This stub enumerates even when no condition has been added, yielding the whole source;
        /// Revit throws an InvalidOperationException when a collector with no filter applied is
        /// iterated or its elements are extracted.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => _source().Where(e => _conditions.All(c => c(e))).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector AddCondition(Func<Element, bool> condition)
        {
            _conditions.Add(condition);
            return this;
        }
    }
}
