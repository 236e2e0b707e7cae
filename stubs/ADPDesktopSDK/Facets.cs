// Stand-in for the facets of Autodesk's ADP desktop analytics SDK (Autodesk.ADPDesktopSDK.Facets), which the 004
// connector fills and hands to the host's SendAdpData: an event (Core) with a scope and a type holds facets, one per
// facet type; the Component facet names the component and carries its attributes. Only the members 004 calls are
// here. Nothing is sent anywhere: the host receives the Core and may print it (ToString gives the event as JSON).
using System.Text.Json;

namespace Autodesk.ADPDesktopSDK.Facets
{
    /// <summary>A facet of an analytics event.</summary>
    public abstract class Facet
    {
        internal abstract object Describe();
    }

    /// <summary>The core of an analytics event: its scope, its type and its facets.</summary>
    public class Core
    {
        private readonly Dictionary<Type, Facet> facets = new Dictionary<Type, Facet>();

        public enum ScopeEnum { System, User }

        public enum TypeEnum { Info, Error }

        public ScopeEnum Scope { get; set; }

        public TypeEnum Type { get; set; }

        /// <summary>The event's facet of that type, made the first time it is asked for.</summary>
        public T Facet<T>() where T : Facet, new()
        {
            lock (facets)
            {
                if (!facets.TryGetValue(typeof(T), out var facet))
                {
                    facet = new T();
                    facets[typeof(T)] = facet;
                }
                return (T)facet;
            }
        }

        public override string ToString()
        {
            lock (facets)
            {
                return JsonSerializer.Serialize(new
                {
                    scope = Scope.ToString(),
                    type = Type.ToString(),
                    facets = facets.ToDictionary(f => f.Key.Name, f => f.Value.Describe())
                });
            }
        }
    }

    /// <summary>The component an event is about, with its attributes.</summary>
    public class Component : Facet
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public string ComponentName { get; set; }

        public string ComponentType { get; set; }

        public void SetComponentAttribute(string name, string value) => attributes[name] = value;

        internal override object Describe() => new { name = ComponentName, type = ComponentType, attributes };
    }
}
