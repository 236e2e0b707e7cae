/*
 * Splits a batch of AssetInfo items into AssetBucket groups that are each converted together.
 * Assets are first sorted into three lists: path-based assets with a unique file name, path-based
 * assets whose file name occurs more than once, and assets that carry Geometry. Unique-name and
 * Geometry assets are packed into buckets of matching source and output format up to a size limit.
 * Every duplicate-name asset goes into one bucket flagged ContainsDuplicates.
 */
using System.Collections;
using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.Internal;

/// <summary>
/// Internal use only
/// </summary>
internal class AssetBuckets: List<AssetBucket>
{
    /// <summary>
    /// Group assets into asset buckets based on size heuristic and conversion process
    /// </summary>
    /// <param name="assets"></param>
    public AssetBuckets(IEnumerable<AssetInfo> assets)
    {
        // Maps each file name, without its directory, to the index of the first asset that used
        // it. Hashtable.Add throws on a repeated key, and that exception is how duplicates are
        // detected below.
        Hashtable filenames = new Hashtable();
        List<AssetInfo> hasPathNoDuplicatedFileName =  new List<AssetInfo>();
        List<AssetInfo> hasPathWithDuplicatedFileName =  new List<AssetInfo>();
        List<AssetInfo> noPath =  new List<AssetInfo>();
        HashSet<int> duplicatedFileNameIndex = new HashSet<int>();
        for (int counter = 0; counter < assets.Count(); counter++)
        {
            // Assets with Geometry set go to noPath without any file name check.
            if (assets.ElementAt(counter).Geometry != null)
            {
                noPath.Add(assets.ElementAt(counter));
            }
            else
            {
                try
                {
                    filenames.Add(Path.GetFileName(assets.ElementAt(counter).Path), counter);
                    hasPathNoDuplicatedFileName.Add(assets.ElementAt(counter));
                }
                catch
                {
                    hasPathWithDuplicatedFileName.Add(assets.ElementAt(counter));
                    // Records the index of the first asset with this name, which is already in the
                    // unique list. For example, paths a/x.stp then b/x.stp record index 0 here.
                    duplicatedFileNameIndex.Add((int)filenames[Path.GetFileName(assets.ElementAt(counter).Path)]);
                }
            }
            
        }

        //move duplicated file name assets from hasPathNoDuplicatedFileName to hasPathWithDuplicatedFileName
        for (int counter = duplicatedFileNameIndex.Count()-1 ; counter >=0 ; counter--)
        {
            // Moves those first occurrences over, so every asset that shares a file name ends up
            // in the duplicate list.
            hasPathWithDuplicatedFileName.Add(assets.ElementAt(duplicatedFileNameIndex.ElementAt(counter)));
            hasPathNoDuplicatedFileName.Remove(assets.ElementAt(duplicatedFileNameIndex.ElementAt(counter)));
        }
        // The target size spreads assets over all but one processor, with a floor of 10. For
        // example, 100 assets on 8 processors give 100 / 7 + 1 = 15, while 20 assets give 20 / 7 +
        // 1 = 3, which is raised to 10.
        int bucketSize = assets.Count() / Math.Max(1, Environment.ProcessorCount - 1) + 1;
        if (bucketSize < 10) bucketSize = 10;
        foreach (AssetInfo asset in hasPathNoDuplicatedFileName)
        {           
            // Reuses the first bucket that still has room and matches the asset's output and
            // source formats; otherwise a new bucket is appended.
            AssetBucket bucket = Find(b => (b.Count == 0 || (b.Count < bucketSize && 
                                        b.OutputFormat == asset.OutputFormat &&
                                        b.SourceFormat == asset.SourceType)));
            if (bucket == null)
            {
                bucket = new AssetBucket();
                this.Add(bucket);
            }
            bucket.Add(asset);
        }

        if (hasPathWithDuplicatedFileName.Count > 0)
        {
            // All duplicate-name assets are kept in a single bucket. An existing bucket is reused
            // only if it is flagged ContainsDuplicates and has room for the whole group, and a
            // newly created flagged bucket is not capped at bucketSize.
            AssetBucket bucket = Find(b => (b.Count == 0 || ((bucketSize - b.Count) >= hasPathWithDuplicatedFileName.Count) && b.ContainsDuplicates));
            if (bucket == null)
            {
                bucket = new AssetBucket();
                bucket.ContainsDuplicates = true;
                this.Add(bucket);
            }
            foreach (AssetInfo asset in hasPathWithDuplicatedFileName)
            {
                bucket.Add(asset);
            }
        }
        if (noPath.Count > 0)
        {
            foreach (AssetInfo asset in noPath)
            {           
                // Geometry assets are placed last with the same matching rule, so they can fill
                // the room left in buckets from the first pass.
                AssetBucket bucket = Find(b => (b.Count == 0 || (b.Count < bucketSize && 
                                            b.OutputFormat == asset.OutputFormat &&
                                            b.SourceFormat == asset.SourceType)));
                if (bucket == null)
                {
                    bucket = new AssetBucket();
                    this.Add(bucket);
                }
                bucket.Add(asset);
            }
        }
    }
}
