/*
 * Builds the DesignTranslator producer and consumer option objects for one run from a FullContext
 * and a list of conversion specs. Each of the three constructors fills Conversions: one exchange
 * conversion, a checked list of asset conversions, or one file path whose target format is worked
 * out from the file. ProducerOptions picks its options type from the kind of the first conversion
 * and the source format of the last asset source. ConsumerOptions picks from the first
 * conversion's target format. Both getters build their object on first read and cache it, and the
 * STEP consumer branch reads the cached producer options, so the order of reads matters there.
 */
using Autodesk.DesignTranslator;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.NativeInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
  /// <summary>
  /// This is an internal class for manipulating conversion options.
  /// </summary>
  internal class ConverterOptions
  {
    #region instance singletons
    /// <summary>
    /// Static, so one lock is shared by every instance; concurrent runs for different deltas write
    /// their multi-source temp JSON files one at a time.
    /// </summary>
    private static readonly object TempFileLock = new object();
    #endregion

    #region fields
    /// <summary>
    /// Caches for the two getters, null until first read. When a format has no matching case they
    /// stay null, so every later read repeats the whole build, including any temp-file writes.
    /// </summary>
    private Autodesk.DesignTranslator.ProducerOptions _producerOptions;
    private Autodesk.DesignTranslator.ConsumerOptions _consumerOptions;
    #endregion

    #region Construction

    /// <summary>
    /// Constructor for exchange input conversion options.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="conversion"></param>
    public ConverterOptions(FullContext context, ExchangeConversionSpec conversion)
    {
      Context = context;
      // The exchange spec is wrapped as the single entry and is not validated here.
      Conversions = new List<ConversionSpec> { conversion };
    }

    /// <summary>
    /// Constructor for asset input conversion options.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="conversions"></param>
    public ConverterOptions(FullContext context, List<AssetConversionSpec> conversions)
    {
      Context = context;
      Conversions = new List<ConversionSpec>();
      // The specs are copied before the empty check, so an empty list still throws; after any
      // constructor returns, Conversions holds at least one entry.
      conversions.ForEach(asset => Conversions.Add(asset));
      if (conversions.Count == 0)
      {
        throw new GeometryConversionException("No sources provided for DesignTranslator execution.");
      }
      // Needed to error out early so library can provide a clear message to council about incompatible geom / multi-source
      // combinations for STEP before running DT (which somewhat opaquely gives an error about "hybrid" plus a stack
      // trace).
      ValidateAssetConversion(conversions);
    }

    /// <summary>
    /// Constructor for file input conversion options.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="sourcePath"></param>
    /// <param name="target"></param>
    /// <exception cref="GeometryConversionException"></exception>
    public ConverterOptions(FullContext context, string sourcePath, DataFormat target = DataFormat.Unknown)
    {
      Context = context;

      // check the file extension to determine the target format
      var actual = Extensions.TargetFormatFromFile(sourcePath, target);
      // An Unknown result from the extension lookup is rejected here rather than becoming an
      // unusable conversion later.
      if (actual == DataFormat.Unknown)
      {
        throw new GeometryConversionException("Unknown file format.");
      }

      // Builds a one-element list holding an asset conversion from the file path to the resolved
      // target format.
      Conversions = [
        new AssetConversionSpec {
          Source = new FileSourceSpec
          {
            Path = sourcePath
          },
          TargetFormat = actual
        }
      ];
    }
    #endregion

    #region properties
    /// <summary>
    /// Returns our internal context object
    /// </summary>
    public FullContext Context { get; }

    public List<ConversionSpec> Conversions { get; }
    #endregion

    #region public properties

    /// <summary>
    /// Returns options for DesignTranslator Producer.
    /// </summary>
    public Autodesk.DesignTranslator.ProducerOptions ProducerOptions
    {
      get
      {
        // Conversions is never empty after construction, so in practice only the null cache check
        // decides whether to build.
        if (_producerOptions == null && Conversions.Count > 0)
        {
          // Exchange
          if (Conversions[0] is ExchangeConversionSpec exchange)
          {
            // Only the first conversion is used for an exchange; the URL, token and exchange flags
            // come from the spec and the context options.
            _producerOptions = new DXProducerOptions(exchange.Exchange.Url)
            {
              AccessToken = exchange.Exchange.AccessToken,
              ProxyUrl = Context.Options.Exchange.ProxyUrl,
              WantAssetIdAsLabel = Context.Options.Exchange.WantAssetIdAsLabel,
              WantParameters = Context.Options.Exchange.WantParameters,
              UseDefaultCategoryMappingTable = Context.Options.Exchange.UseDefaultCategoryMappingTable
            };
          }
          // Asset
          else
          {
            var sources = new List<NativeInterop.Source>();
            // Once we support other file types (e.g. .rcs), the else clause will need to determine and store the file type
            // along with the path in the sources list
            var sourceType = DataFormat.Unknown;

            // The foreach casts each entry to AssetConversionSpec. This holds because a
            // non-exchange first entry means the list came from the asset or file constructor.
            foreach (AssetConversionSpec conversion in Conversions)
            {
              if (conversion.Source is FileSourceSpec fileSource)
              {
                var source = new NativeInterop.Source
                {
                  Name = fileSource.Path
                };
                // Undefined leaves the file's own units in place. Any other value is cast by
                // number to the native enum and flagged as an override.
                if (fileSource.LengthUnits != UnitType.Undefined)
                {
                  source.Units = (NativeInterop.UnitType)fileSource.LengthUnits;
                  source.OverrideSourceUnits = true;
                }
                if (fileSource.Styles != null && fileSource.Styles.Count > 0)
                {
                  var stylesMap = new List<string>();

                  foreach (var style in fileSource.Styles)
                  {
                    stylesMap.Add(style.ToJSONString());
                  }
                  // Each style is serialized on its own and the results are serialized again as an
                  // array of strings. For two styles this gives a JSON array of two JSON-encoded
                  // strings, not an array of objects.
                  source.Style = JsonConvert.SerializeObject(stylesMap).ToString();
                }
                if (fileSource.SubEntStyles != null && fileSource.SubEntStyles.SubEntityStylesMap.Count > 0)
                {
                  source.SubEntStylesMap = fileSource.SubEntStyles.ToJSONString();
                }

                if (fileSource.PolygonStyleIndex != null && fileSource.PolygonStyleIndex.Count > 0)
                {
                  source.PolygonIndexStylesMap = fileSource.PolygonStyleIndex.ToJSONString();
                }

                sources.Add(source);
                // Overwritten on every iteration, so the last source decides the producer type;
                // construction-time validation makes all entries agree.
                sourceType = fileSource.SourceFormat;
              }
              else if (conversion.Source is MultiSourceSpec multiSource)
              {
                string tempFilePath = multiSource.TempJSONFileName();
                // The chosen temp path is stored back on the spec, so it can be found after this
                // getter returns.
                multiSource.TempJSONFilePath = tempFilePath;

                //Avoid race condition while copying. When many deltas are processed
                //concurrenlty, they can try to write the same file at the same time.
                lock (TempFileLock)
                {
                  // A prebuilt multi-source JSON file on the context is copied over the temp file;
                  // otherwise the spec is written out. A blank OriginatingSystem is passed as
                  // null.
                  if (string.IsNullOrWhiteSpace(Context.MultiSourceJson))
                  {
                    SourceSpecUtil.WriteToJsonFile(multiSource, tempFilePath, string.IsNullOrWhiteSpace(Context.Options.MULTISOURCE.OriginatingSystem) ? null : Context.Options.MULTISOURCE.OriginatingSystem);
                  }
                  else
                  {
                    File.Copy(Context.MultiSourceJson, tempFilePath, overwrite: true);
                  }
                }
                var source = new NativeInterop.Source
                {
                  Name = tempFilePath,
                  Units = (NativeInterop.UnitType)multiSource.LengthUnits,
                };
                sources.Add(source);
                sourceType = multiSource.SourceFormat;
              }
              else
              {
                throw new GeometryConversionException("Bad asset source spec.");
              }
            }

            // Source formats without a case, such as Unknown, leave the producer options null.
            switch (sourceType)
            {
              case DataFormat.IFC:
                _producerOptions = new IFCProducerOptions
                {
                  Sources = sources,
                  WantOpeningsInHierarchy = Context.Options.IFC.WantOpeningsInHierarchy
                };
                break;

              case DataFormat.MULTI:
                // MULTI input also needs the schema file from the context.
                _producerOptions = new MULTIProducerOptions(sources)
                {
                  SchemaFile = Context.Schemas.SchemaFile
                };
                break;

              case DataFormat.OBJ:
                _producerOptions = new OBJProducerOptions(sources);
                break;

              case DataFormat.SMB:
                // SMB input is read with the SAT producer; the matching consumer below writes
                // binary SAT.
                _producerOptions = new SATProducerOptions(sources);
                break;

              case DataFormat.STEP:
                _producerOptions = new STEPProducerOptions(sources);
                break;

              case DataFormat.TTMESH:
                _producerOptions = new TTMESHProducerOptions(sources);
                break;

              default:
                break;
            }
          }
        }
        return _producerOptions;
      }
    }

    /// <summary>
    /// Returns options for DesignTranslator Consumer.
    /// </summary>
    public Autodesk.DesignTranslator.ConsumerOptions ConsumerOptions
    {
      get
      {
        if (_consumerOptions == null && Conversions.Count > 0)
        {
          // Only the first conversion's target is used; the asset constructor has already made all
          // targets equal.
          var target = Conversions[0].TargetFormat;
          switch (target)
          {
            case DataFormat.IFC:
              _consumerOptions = new IFCConsumerOptions
              {
                OutputFolder = Context.OutputDirectory,
                GeometryConversion = (IFCConsumerOptions.GeometryConversionEnum)Context.Options.IFC.GeometryConversion,
                UseRevitToIFCParameterMapping = Context.Options.IFC.UseRevitToIFCParameterMapping
              };
              break;

            case DataFormat.OBJ:
              _consumerOptions = new OBJConsumerOptions
              {
                OutputFolder = Context.OutputDirectory
              };
              break;

            case DataFormat.SMB:
              _consumerOptions = new SATConsumerOptions
              {
                OutputFolder = Context.OutputDirectory,
                IsBinary = true,
                SATVersion = (SATConsumerOptions.SATVersionEnum)Context.Options.SMB.Version,
                WantOverrideStyleWithMaterialStyle = Context.Options.SMB.WantOverrideStyleWithMaterialStyle
              };
              break;

            case DataFormat.STEP:
              _consumerOptions = new STEPConsumerOptions
              {
                OutputFolder = Context.OutputDirectory,
                AppProtocol = (STEPConsumerOptions.ApplicationProtocol)Context.Options.STEP.Protocol,
                Tolerance = Context.Options.STEP.Tolerance,
                FlattenAssembly = Context.Options.STEP.FlattenAssembly
              };

              // The producer can only produce AP242 for MULTI input
              var stepConsumerOptions = _consumerOptions as STEPConsumerOptions;
              // This reads the cached producer field, not the property. If ProducerOptions was
              // read first and built MULTI options with at least one source, AP242 replaces the
              // configured protocol. If ConsumerOptions is read first, the configured protocol is
              // kept, and later reads return that cached object.
              if (_producerOptions != null && (_producerOptions as MULTIProducerOptions)?.Sources?.Count > 0)
              {
                stepConsumerOptions.AppProtocol = STEPConsumerOptions.ApplicationProtocol.AP242;
              }
              break;

            case DataFormat.SVF:
              _consumerOptions = new SVFConsumerOptions
              {
                OutputFolder = Context.OutputDirectory,
                ViewData = Context.Options.SVF.ViewData
              };
              break;

            case DataFormat.TTMESH:
              _consumerOptions = new TTMESHConsumerOptions
              {
                OutputFolder = Context.OutputDirectory,
                WantColorsForPolygons = Context.Options.TTMESH.AddColorToTritonMesh
              };
              break;

            // Targets without a case, such as MULTI or Unknown, leave the consumer options null.
            default:
              break;
          }
        }
        return _consumerOptions;
      }
    }
    #endregion

    #region private methods

    /// <summary>
    /// Validates an asset conversion.
    /// </summary>
    /// <param name="conversions"></param>
    private void ValidateAssetConversion(List<AssetConversionSpec> conversions)
    {
      // Only the first entry decides which check runs; the helper checks then compare every other
      // entry with it. A first source of any other kind passes with no checks.
      var first = conversions[0];
      if (first.Source is InstanceSpec)
      {
        throw new GeometryConversionException("Instance spec can only be contained within a MultiSourceSpec.");
      }
      if (first.Source is GeometrySourceSpec)
      {
        throw new GeometryConversionException("Geometry source conversions are not done via DesignTranslator.");
      }
      else if (first.Source is MultiSourceSpec)
      {
        ValidateMultiSourceAssetConversion(conversions);
      }
      else if (first.Source is FileSourceSpec)
      {
        ValidateFileAssetConversion(conversions);
      }
    }

    /// <summary>
    /// Validate conversion when source is one or more files.
    /// </summary>
    /// <param name="conversions"></param>
    private void ValidateFileAssetConversion(List<AssetConversionSpec> conversions)
    {
      // The first entry sets the reference formats, so the loop starts at index 1. A single-entry
      // list passes without any comparison.
      var sourceFormat = ((FileSourceSpec)(conversions[0].Source)).SourceFormat;
      var targetFormat = conversions[0].TargetFormat;

      for (var i = 1; i < conversions.Count; i++)
      {
        var oneConversion = conversions[i];
        // Rejects mixing file sources with any other source kind in one run.
        if (!(oneConversion.Source is FileSourceSpec))
        {
          throw new GeometryConversionException("All conversions in the list must be file conversions.");
        }
        if (oneConversion.TargetFormat != targetFormat)
        {
          throw new GeometryConversionException("All target formats must match for a single DesignTranslator run.");
        }
        if ((oneConversion.Source as FileSourceSpec).SourceFormat != sourceFormat)
        {
          throw new GeometryConversionException("All source formats must match for a single DesignTranslator run.");
        }
      }

    }

    /// <summary>
    /// Validate conversion when source is a MultiSource.
    /// </summary>
    /// <param name="conversions"></param>
    private void ValidateMultiSourceAssetConversion(List<AssetConversionSpec> conversions)
    {
      // Same scheme as the file check: the first multi-source spec is the reference, and every
      // later entry must be a multi-source with matching source and target formats.
      var sourceFormat = ((MultiSourceSpec)(conversions[0].Source)).SourceFormat;
      var targetFormat = conversions[0].TargetFormat;

      for (var i = 1; i < conversions.Count; i++)
      {
        var oneConversion = conversions[i];
        if (!(oneConversion.Source is MultiSourceSpec))
        {
          throw new GeometryConversionException("All conversions in the list must be multi-source conversions.");
        }
        if (oneConversion.TargetFormat != targetFormat)
        {
          throw new GeometryConversionException("All target formats must match for a single DesignTranslator run.");
        }
        if ((oneConversion.Source as MultiSourceSpec).SourceFormat != sourceFormat)
        {
          throw new GeometryConversionException("All source formats must match for a single DesignTranslator run.");
        }
      }
    }
    #endregion
  }
}
