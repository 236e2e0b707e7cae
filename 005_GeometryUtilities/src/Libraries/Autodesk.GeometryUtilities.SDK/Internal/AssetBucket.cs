/*
 * Keeps a list of AssetInfo entries that must all share the first entry's output and source
 * formats. Setting ContainsDuplicates turns that check off, and both format properties then report
 * no format.
 */
using System;
using System.Collections.Generic;
using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.Internal
{
    internal class AssetBucket : List<AssetInfo>
    {
        public bool ContainsDuplicates;
        new public void Add(AssetInfo asset)
        {
            // The first asset sets the bucket's formats, so it is not checked. Because this Add
            // hides List.Add, the check runs only when Add is called through an AssetBucket
            // reference.
            if (Count > 0 && (!ContainsDuplicates))
            {
                if (asset.OutputFormat != OutputFormat) throw new ArgumentException("Output formats in a single bucket must match.");
                if (asset.SourceType != SourceFormat) throw new ArgumentException("Source formats in a single bucket must match.");
            }
            base.Add(asset);
        }

        public string OutputFormat
        {
            get
            {
                if (Count == 0 || ContainsDuplicates) return "none";
                else return this[0].OutputFormat;
            }
        }

        public SourceType SourceFormat
        {
            get
            {
                if (Count == 0 || ContainsDuplicates) return SourceType.UNKNOWN;
                else return this[0].SourceType;
            }
        }

    };
}
