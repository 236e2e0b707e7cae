/*
 * Wraps a Revit FilteredElementCollector behind IRevitElementCollector. OfClass filters act on the
 * native collector and return this same wrapper, so calls can be chained. Every query runs the
 * collector and wraps each element by its kind: groups, then parameter filter elements, and
 * otherwise whatever RevitDocument.WrapElement gives.
 */
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

using View = Autodesk.Revit.DB.View;

/// <summary>
///     Wraps a Revit element collector; the elements it gives are wrapped by their kind.
/// </summary>
internal class RevitElementCollector : IRevitElementCollector
{
    /// <summary>
    ///     The native classes of the wrapper interfaces that callers collect by.
    /// </summary>
    private static readonly Dictionary<Type, Type> NativeClasses = new()
    {
        [typeof(IRevitElement)] = typeof(Element),
        [typeof(IRevitView)] = typeof(View),
        [typeof(IRevitView3D)] = typeof(View3D),
        [typeof(IRevitGroup)] = typeof(Group),
        [typeof(IRevitParameterFilterElement)] = typeof(ParameterFilterElement),
    };

    private readonly FilteredElementCollector _collector;

    public RevitElementCollector(FilteredElementCollector collector)
    {
        _collector = collector;
    }

    public IRevitElementCollector OfClass(Type classType)
    {
        _collector.OfClass(classType);
        return this;
    }

    /// <summary>
    /// Looks up the native class of the wrapper interface, so OfClass&lt;IRevitGroup&gt;() filters
    /// by Group. A type missing from NativeClasses throws KeyNotFoundException.
    /// </summary>
    public IRevitElementCollector OfClass<T>() where T : IRevitElement => OfClass(NativeClasses[typeof(T)]);

    public IEnumerable<T> Cast<T>() => ToList().Cast<T>();

    /// <summary>
    /// Each call enumerates the native collector again and builds new wrappers; Cast, Where and
    /// OrderBy all go through here.
    /// </summary>
    public List<IRevitElement> ToList() => _collector.Select(Wrap).ToList();

    public IEnumerable<IRevitElement> Where(Func<IRevitElement, bool> predicate) => ToList().Where(predicate);

    public IOrderedEnumerable<IRevitElement> OrderBy<TKey>(Func<IRevitElement, TKey> keySelector) => ToList().OrderBy(keySelector);

    public T GetNativeElement<T>()
    {
        return (T)(object)_collector;
    }

    /// <summary>
    /// Group and ParameterFilterElement are matched before the general fallback.
    /// </summary>
    private static IRevitElement Wrap(Element element) => element switch
    {
        Group group => new RevitGroup(group),
        ParameterFilterElement filter => new RevitParameterFilterElement(filter),
        _ => RevitDocument.WrapElement(element),
    };
}
