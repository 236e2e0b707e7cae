using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
    /// <summary>
    /// A convenient set of SourceSpec. The Add function returns a flag to tell if
    /// the spec is a new one. If the object to be added is a MultiSourceSpec, the
    /// new spec will be set as the TopSpec. By now, only the first SourceSpec added
    /// to this set can be a MultiSourceSpec. The spec equality is defined to take
    /// under consideration only the SourceData.
    /// </summary>
    internal class SourceSpecSet
    {
        private readonly HashSet<SourceSpec> _specs = new();

        public bool Add(SourceSpec spec)
        {
            // Only the first spec added can become TopSpec. A MultiSourceSpec added later is
            // stored but leaves TopSpec unchanged.
            if (_specs.Count == 0 && spec is MultiSourceSpec multiSpec)
                TopSpec = multiSpec;
            // Returns false for a spec equal to one already held. The first instance stays, and
            // TryGetValue hands back that stored instance.
            return _specs.Add(spec);
        }

        public bool TryGetValue(SourceSpec equalValue, out SourceSpec actualValue)
        {
            return _specs.TryGetValue(equalValue, out actualValue);
        }

        public int Count => _specs.Count;

        public MultiSourceSpec TopSpec { get; set; }
    }
}
