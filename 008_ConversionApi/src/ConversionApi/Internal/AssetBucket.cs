using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
  /// <summary>
  /// A class to encapsulate assets grouped into buckets.  Each bucket can contain one or more AssetConversionSpec.
  /// </summary>
  internal class AssetBucket : List<AssetConversionSpec>
  {
    /// <summary>
    /// This setting is used to specify that the bucket contains duplicate file name assets.  Sometimes input assets have different directories, but the same names.
    /// If we pass those filenames to the query or convert API, they will be considered the same file.  This causes problems, because often the files have different
    /// contents, or they may in fact be the same file.  In those case, we don't want to bundle two asset with the same name into the same conversion.  When this setting
    /// is true, we these lump assets into a bucket dedicated to containing only this type of asset.
    /// </summary>
    public bool ContainsDuplicates;

    /// <summary>
    /// Adds a conversion spec, and because an asset bucket has groups of assetss that share a traget format and source format, this methid will throw an exception 
    /// if the user tries to add conversions incompatible with the bucket.
    /// </summary>
    /// <param name="conversion"></param>
    /// <exception cref="ArgumentException"></exception>
    public new void Add(AssetConversionSpec conversion)
    {
      // The check starts only after the first entry, which fixes the bucket's formats for all
      // later ones. A duplicates bucket skips it and accepts any mix of formats.
      if (Count > 0 && !ContainsDuplicates)
      {
        if (conversion.TargetFormat != TargetFormat)
        {
          throw new ArgumentException("Output formats in a single bucket must match.");
        }
        if (conversion.Source.SourceFormat != SourceFormat)
        {
          throw new ArgumentException("Source formats in a single bucket must match.");
        }
      }
      base.Add(conversion);
    }

    /// <summary>
    /// Return the uniform target format for the bucket.
    /// </summary>
    public DataFormat TargetFormat => Count == 0 || ContainsDuplicates ? DataFormat.Unknown : this[0].TargetFormat;

    /// <summary>
    /// Return the uniform source format for the bucket.
    /// </summary>
    public DataFormat SourceFormat => Count == 0 || ContainsDuplicates ? DataFormat.Unknown : this[0].Source.SourceFormat;
  }

  /// <summary>
  /// A class to group asset conversions according to constraints.
  /// </summary>
  internal class AssetBuckets : List<AssetBucket>
  {
    /// <summary>
    /// Create a class with assets grouped in buckets that constraints can be executed together.
    /// </summary>
    /// <param name="conversions"></param>
    public AssetBuckets(IEnumerable<AssetConversionSpec> conversions)
    {
      // Maps a file name, with the directory stripped, to the index of the first conversion that
      // used it. Hashtable.Add throws on a repeated key, and the catch below treats that as a
      // duplicate name.
      var assetHashtable = new System.Collections.Hashtable();
      var fileAssets = new List<AssetConversionSpec>();
      var duplicateAssets = new List<AssetConversionSpec>();
      var geometryAssets = new List<AssetConversionSpec>();
      var multiAssets = new List<AssetConversionSpec>();
      // A set, so a name seen three or more times records its first index only once.
      HashSet<int> duplicateIndices = new HashSet<int>();

      //1. Store different assets in list
      //2. Store assets with duplicate filenames.  What does same filenames mean?  Ignore the directory, only look at the file part of the
      //   path.
      //3. Store multisource assets
      for (var i = 0; i < conversions.Count(); i++)
      {
        var c = conversions.ElementAt(i);

        // Geometry sources and geometry conversions are set aside before the cast to
        // FileSourceSpec below, since they are not file sources.
        if (c.Source is GeometrySourceSpec || c.IsGeometryConversion)
        {
          geometryAssets.Add(c);
          continue;
        }

        if (c.Source is MultiSourceSpec)
        {
          multiAssets.Add(c);
          continue;
        }

        if (c.Source is InstanceSpec)
        {
          throw new Exceptions.GeometryConversionException("Instance source spec not valid at this level.");
        }
        // Any source not matched above is taken to be a file source; another type throws
        // InvalidCastException here.
        var fileSourceSpec = (FileSourceSpec)c.Source;
        try
        {
          // Keys use default string equality, which is ordinal and case-sensitive, so "a.ifc" and
          // "A.IFC" count as different names.
          assetHashtable.Add(System.IO.Path.GetFileName(fileSourceSpec.Path), i);
          fileAssets.Add(c);
        }
        catch
        {
          // The later asset goes straight to the duplicates. The first holder's index is kept so
          // it can be pulled out too. For example, dir1/x.ifc, dir2/x.ifc and dir3/x.ifc all end
          // up as duplicates.
          duplicateAssets.Add(c);
          duplicateIndices.Add((int)assetHashtable[System.IO.Path.GetFileName(fileSourceSpec.Path)]);
        }
      }

      //Remove all assets that have duplicate file names
      for (int i = duplicateIndices.Count() - 1; i >= 0; i--)
      {
        // Moves each first holder of a shared name from the file list to the duplicates, so no
        // asset sharing a name stays in an ordinary bucket.
        duplicateAssets.Add(conversions.ElementAt(duplicateIndices.ElementAt(i)));
        fileAssets.Remove(conversions.ElementAt(duplicateIndices.ElementAt(i)));
      }

      //Compute the bucket size.  For now, divide the work evenly across the cores.  The theory is, we
      //need another core for title material at the end.  As machines get more core, this probably won't
      //be correct.
      int bucketSize = conversions.Count() / Math.Max(1, Environment.ProcessorCount - 1) + 1;
      // The Max(1, ...) avoids a division by zero on a single core. With 100 conversions on 8
      // cores the size is 100 / 7 + 1 = 15. With 20 conversions it is 3, which is raised to 10
      // here.
      if (bucketSize < 10)
      {
        bucketSize = 10; //Bundling assets may incur some overhead.  So large bucket size means less assembly overhead.
      }

      foreach (var conversion in fileAssets)
      {
        // A bucket is reused only if it has room and matches both formats; otherwise a new bucket
        // starts.
        var bucket = Find(b => b.Count == 0 || (b.Count < bucketSize && b.TargetFormat == conversion.TargetFormat && b.SourceFormat == conversion.Source.SourceFormat));
        if (bucket == null)
        {
          bucket = new AssetBucket();
          Add(bucket);
        }
        bucket.Add(conversion);
      }

      if (duplicateAssets.Count > 0)
      {
        // All duplicates go into one bucket together. An existing duplicates bucket is reused only
        // if it can take all of them. A new one takes every duplicate, even beyond bucketSize.
        var bucket = Find(b => b.Count == 0 || ((bucketSize - b.Count) >= duplicateAssets.Count && b.ContainsDuplicates));
        if (bucket == null)
        {
          bucket = new AssetBucket();
          // Must be set before the first Add so that mixed formats pass the check in Add.
          bucket.ContainsDuplicates = true;
          Add(bucket);
        }
        foreach (var conversion in duplicateAssets)
        {
          bucket.Add(conversion);
        }
      }

      // Multi-source assets are placed after file assets with the same rule, so they can join a
      // file bucket that has room and matching formats.
      if (multiAssets.Count > 0)
      {
        foreach (var conversion in multiAssets)
        {
          var bucket = Find(b => b.Count == 0 || (b.Count < bucketSize && b.TargetFormat == conversion.TargetFormat && b.SourceFormat == conversion.Source.SourceFormat));
          if (bucket == null)
          {
            bucket = new AssetBucket();
            Add(bucket);
          }
          bucket.Add(conversion);
        }
      }

      // Geometry assets are placed last by the same format rule.
      if (geometryAssets.Count > 0)
      {
        foreach (var conversion in geometryAssets)
        {
          var bucket = Find(b => b.Count == 0 || (b.Count < bucketSize && b.TargetFormat == conversion.TargetFormat && b.SourceFormat == conversion.Source.SourceFormat));
          if (bucket == null)
          {
            bucket = new AssetBucket();
            Add(bucket);
          }
          bucket.Add(conversion);
        }
      }
    }
  }
}
