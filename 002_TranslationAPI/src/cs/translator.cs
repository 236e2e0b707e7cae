using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System.Linq;

namespace Autodesk.DesignTranslator
{
    #region MULTI Format
    /// <summary>
    /// Producer options specific to producing the MULTI file format.
    /// </summary>
    public class MULTIProducerOptions : ProducerOptions
    {
        /// <summary>
        /// The list starts empty, but the list constructor can assign null. That is why ToJSON and
        /// Validate test for both null and empty.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();
        /// <summary>
        /// Initialize a new instance of MULTIProducerOptions.
        /// </summary>
        public MULTIProducerOptions() { this.Type = FormatType.MULTI; }

        /// <summary>
        /// Initialize a new instance of MULTIProducerOptions with sources for MULTI files.
        /// </summary>
        /// <param name="sources">MULTI producer sources.</param>
        public MULTIProducerOptions(List<Source> sources) { this.Type = FormatType.MULTI; this.Sources = sources; }
        public string SchemaFile { get; set; }

        /// <inheritdoc/>
        public override JObject ToJSON()
        {
            var json = base.ToJSON();
            // Serialization rejects a missing or empty source list by itself, without relying on
            // Validate having run. File existence and format are checked only in Validate.
            if ((Sources == null) || (Sources.Count == 0))
            {
                throw new JSONSerializeException("Options must contain at least one source file.");
            }
            json["sources"] = Utilities.ToJArray(Sources);
            // Only a non-empty SchemaFile is written, and a whitespace-only value passes this test
            // and is emitted. The path is not checked in Validate.
            if (!string.IsNullOrEmpty(SchemaFile))
            {
                json["schema-file"] = SchemaFile;
            }

            return json;
        }

        /// <inheritdoc/>
        public override void Validate()
        {
            if ((this.Sources == null) || (Sources.Count == 0))
            {
                throw new ValidationException($"MULTIProducerOptions: property \"Sources\" is required.");
            }
            // Sources are checked in list order and the first failure throws, so later files are
            // not examined. Existence is tested before the format check.
            foreach (Source s in this.Sources)
            {
                if (!System.IO.File.Exists(s.Name))
                {
                    throw new ValidationException($"MULTIProducerOptions: cannot find file \"{s.Name}\"");
                }
                // ToDataFormat receives only the file name. A source is accepted when that name
                // maps to FormatType.MULTI.
                if (Utilities.ToDataFormat(s.Name) != FormatType.MULTI) // not a valid JSON file extension
                {
                    throw new ValidationException($"MULTIProducerOptions: file \"{s.Name}\" does not appear to be a JSON file.");
                }
            }
        }
    }
    #endregion

    #region OBJ Format
    /// <summary>
    /// Options for consuming a high-fidelity TechDirect JSON file into OBJ format.
    /// </summary>
    /// <remarks>
    /// Initialize a new instance of OBJProducerOptions.
    /// </remarks>
    public class OBJProducerOptions: ProducerOptions
    {
        /// <summary>
        /// Initialize a new instance of OBJProducerOptions.
        /// </summary>
        public OBJProducerOptions() { this.Type = FormatType.OBJ; }
        
        /// <summary>
        /// Initialize a new instance of OBJProducerOptions with a list of sources (OBJ files) to be processed
        /// </summary>
        /// <param name="sources">A list of strings of each OBJ file's path to consume</param>
        public OBJProducerOptions(List<Source> sources) { this.Type = FormatType.OBJ; this.Sources = sources; }


        /// <summary>
        /// The sources (OBJ files) to be consumed.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();

        /// <summary>
        /// This is serialized through ToString into "respect-hierarchy", so the member names are
        /// the emitted values.
        /// </summary>
        public enum HierarchyType
        {
            /// <summary>
            /// No hierarchy, but the output is still by instance
            /// </summary>
            None,
            /// <summary>
            /// "g" names from the OBJ file
            /// </summary>
            JustGroups,
            /// <summary>
            /// "o" names and "g" names from the OBJ file. Both objects and groups are considered.
            /// </summary>
            ObjectsAndGroups
        }

        /// <summary>
        /// How to build the hierarchy. Mixing "g" names and "o" names is intended only if the source file was written by a Simplify3D tool.
        /// </summary>
        public HierarchyType? RespectHierarchy { get; set; }
        /// <summary>
        /// The length unit of the output high-fidelity TechDirect JSON.
        /// </summary>
        public UnitType? Unit { get; set; }

        /// <inheritdoc/>
        public override JObject ToJSON()
        {
            var json = base.ToJSON();
            // This mirrors Validate so that serialization alone still refuses an empty source
            // list. It does not touch the file system.
            if (this.Sources == null || (this.Sources != null && this.Sources.Count == 0))
            {
                throw new JSONSerializeException("Options must contain at least one source.");
            }
            json["sources"] = Utilities.ToJArray(this.Sources);
            // Hierarchy and unit are written by enum name, so ObjectsAndGroups becomes
            // "ObjectsAndGroups". Renaming a member changes the emitted value.
            if (RespectHierarchy != null)
            {
                json["respect-hierarchy"] = this.RespectHierarchy.ToString();
            }
            if (Unit != null)
            {
                json["unit-type"] = this.Unit.ToString();
            }
            return json;
        }

        /// <inheritdoc/>
        public override void Validate()
        {
            if (this.Sources == null || (this.Sources != null && this.Sources.Count == 0))
            {
                throw new ValidationException($"OBJProducerOptions: property \"Sources\" is required.");
            }
            // Checks run in the same order as the other producers: existence first, then the OBJ
            // format mapping. Each check stops at the first failing source.
            foreach (Source s in this.Sources)
            {
                if (!System.IO.File.Exists(s.Name))
                {
                    throw new ValidationException($"OBJProducerOptions: cannot find file \"{s.Name}\"");
                }
                if (Utilities.ToDataFormat(s.Name) != FormatType.OBJ)
                {
                    throw new ValidationException($"OBJProducerOptions: file \"{s.Name}\" does not appear to be an OBJ file.");
                }
            }
        }
    }

    /// <summary>
    /// These are consumer options for writing OBJ files. Only OutputFolder is required, and every
    /// other setting is emitted only when it is set.
    /// </summary>
    public class OBJConsumerOptions : ConsumerOptions
    {
        /// <summary>
        /// Initialize a new instance of OBJConsumerOptions. 
        /// </summary>
        public OBJConsumerOptions() { this.Type = FormatType.OBJ; }

        /// <summary>
        /// The folder the OBJ files are written to.
        /// </summary>
        public string OutputFolder { get; set; }
        
        /// <summary>
        /// The output type is written by member name to "file-save-mode", so renaming a member
        /// changes the emitted value.
        /// </summary>
        public enum OutputType
        {
            /// <summary>
            /// The default behavior:
            /// 
            /// +When hierarchy is enabled:
            /// the output will be written to a single OBJ file.
            /// All geometry contained in the high-fidelity TechDirect JSON source file will be written.
            /// 
            /// + Assumptions that will be invalidated by any other file save mode:
            /// only one file per instance (as opposed to one file per part), necessary instance transformations always written.
            /// Without hierarchy, this mode is synonymous to one file per part instance.
            /// </summary>
            OneFileForAll,
            /// <summary>
            /// One file per instance. This is difference from part write mode, in which only one file is produced for each part regardless how many instances it has.
            /// Moreover, this is the only file save mode the hierarchy option works, including "JSON_FSM_PART_INSTANCE" and "REDUNDANT_GEOMETRY" options.
            /// </summary>
            OneFilePerPartInstance
        }

        /// <summary>
        /// How to save OBJ files to the output folder.
        /// </summary>
        public OutputType? FileSaveMode { get; set; }
        
        /// <summary>
        /// Whether or not to use in-house tessellator.
        /// </summary>
        public bool? WantASMTessellation { get; set; }
        /// <summary>
        /// Whether or not to use in-house tessellator if the processor has the same feature.
        /// </summary>
        public bool? WantKeepFaceSegments { get; set; }

        /// <inheritdoc/>
        public override JObject ToJSON()
        {
            var json = base.ToJSON();
            // A blank or whitespace-only folder is treated as missing.
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                throw new JSONSerializeException("Output folder is required in consumer options.");
            }
            json["output-folder"] = this.OutputFolder;
            if (FileSaveMode != null)
            {
                json["file-save-mode"] = this.FileSaveMode.ToString();
            }
            // Nullable bools are written as JSON booleans, and an unset value leaves its key out.
            if (WantASMTessellation != null)
            {
                json["want-asm-tessellation"] = this.WantASMTessellation;
            }
            if (WantKeepFaceSegments != null)
            {
                json["want-keep-face-segments"] = this.WantKeepFaceSegments;
            }
            return json;
        }

        /// <inheritdoc/>
        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                throw new ValidationException("OBJConsumerOptions: property \"OutputFolder\" is required.");
            }
        }
    }
    #endregion

    #region Base Classes for Options
    /// <summary>
    /// This is abstract with a protected constructor, so only the format-specific producers can be
    /// instantiated. Each of them sets Type in its own constructors.
    /// </summary>
    public abstract class ProducerOptions : NativeInterop.Options
    {
        protected ProducerOptions()
        {
        }
    }

    /// <summary>
    /// This is abstract with a protected constructor, so only the format-specific consumers can be
    /// instantiated.
    /// </summary>
    public abstract class ConsumerOptions : NativeInterop.Options
    {
        protected ConsumerOptions() { }
    }

    /// <summary>
    /// This holds four strings and has no validation or serialization of its own.
    /// </summary>
    public class ProductIdentifier
    {
        public string LineCode { get; set; }
        public string Release { get; set; }
        public string Language { get; set; }
        public string CommandName { get; set; }
    }

    public class EditableUnitScaleSetting
    {
        public bool WantUnitScale { get; set; }
        public virtual JObject ToJSON()
        {
            // Unlike the option classes, this always writes all three keys, and both enums go out
            // as integers rather than names. WantUnitScale defaults to false, so
            // "want-unit-scale": false is sent even when it was never set.
            return new JObject
            {
                ["want-unit-scale"]     = this.WantUnitScale,
                ["unit-scale-type"]     = (int)this.UnitScaleType,
                ["constant-unit-type"]  = (int)this.ConstantTargetUnit
            };
        }

        /// <summary>
        /// These defaults reach the output whenever the caller leaves them unset, because ToJSON
        /// writes them unconditionally.
        /// </summary>
        public UnitScaleTypeEnum UnitScaleType             { get; set; } = UnitScaleTypeEnum.UnitScaleType_RootDisplayUnit;
        public UnitType          ConstantTargetUnit        { get; set; } = UnitType.Meter;
    }

    /// <summary>
    /// Common options related to (a) reading from source formats into the TechDirect high-fidelity JSON format, (b) writing from TechDirect high-fidelity JSON format into being viewable in JSON or being stored to disk.
    /// </summary>
    /// <remarks>
    /// Using this class involves specifying whether to build a hierarchy and which sort of objects to produce (the "wants").
    /// </remarks>
    public class ProcessorOptions
    {
        public enum Hierarchy
        {
            /// <summary>
            /// Loop over the complete hierarchy of files containing assemblies and build up the complete hierarchy including all assemblies and geometry.
            /// </summary>
            /// <remarks>
            /// If only instance transforms are needed, then turn off the "want" flags for the geometry such that only the pointers to the Assembly objects are produced. For example, if only transforms are needed then please consider setting "NoGeometry" instead.
            /// </remarks>
            All,
            /// <summary>
            /// Create the assembly instances within the "ModelHierarchy", but do not subsequently expand the assemblies EntityGroups into the database (Assembly contents will not be processed).
            /// </summary>
            NoGeometry,
            /// <summary>
            /// Instead of processing a full high fidelity database, output the instance transformation of each part with top worldspace transforms of the file. Ignore all the "wants" for reporting and load those geometries that support top-level instances only.
            /// </summary>
            /// <remarks>
            /// This speeds up as processors' sheer handling of the full database is mitigated.
            /// </remarks>
            TopFileGeometry
        }
        /// <summary>
        /// When hierarchy is enabled, this option controls the "part" handling disposition.
        /// </summary>
        public Hierarchy? HierarchyOption { get; set; }

        /// <summary>
        /// Directory path of the journal file, which is a way to find basic information for a file without loading the entire file.
        /// </summary>
        public string JournalPath { get; set; }
        /// <summary>
        /// Provide specific product workflow Id so technical support team could conduct more efficient root cause analysis with big data.
        /// </summary>
        public string WorkflowId { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database animations (third-party) and keyframes (Inventor Presentation Files).
        /// </summary>
        public bool? WantAnimation { get; set; }
        /// <summary>
        /// Whether or not to assert that an entity is not NULL before calling member functions of that entity.
        /// </summary>
        public bool? WantAssert { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database camera objects.
        /// </summary>
        public bool? WantCamera { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the configuration data stored in the database. Among the many CAD formats that support configurations are CATIA, Inventor, Creo Pro/Engineer, NX, and SolidWorks.
        /// </summary>
        public bool? WantConfig { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database CSys objects. Superset of wants: want-work-axis, want-work-plane, and want-work-point.
        /// </summary>
        public bool? WantCoordSys { get; set; }
        /// <summary>
        /// If turned on, the CurveOptions combine all curves into a single curve entity group.
        /// </summary>
        public bool? WantCurve { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database of material information.
        /// </summary>
        public bool? WantMaterial { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the PMI information.
        /// </summary>
        public bool? WantPMI { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database the solid Point objects. Superset of wants: want-sketch-point and want-work-point.
        /// </summary>
        public bool? WantPoint { get; set; }
        /// <summary>
        /// Reserved. Not fully supported yet.
        /// </summary>
        public bool? WantPolygonMesh { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database sketch curves. Superset of wants: want-work-axis, want-work-plane.
        /// </summary>
        public bool? WantSketchCurve { get; set; }
        /// <summary>
        /// Reserved. Not fully supported yet.
        /// </summary>
        public bool? WantSketchPoint { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database solid geometry, i.e. the ACIS "BODY" objects.
        /// </summary>
        public bool? WantSolid { get; set; }
        /// <summary>
        /// Reserved. Not fully supported yet.
        /// </summary>
        public bool? WantSubdivMesh { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing to the database surfaces. Information of a B-Spline surface could be read from files in SAT, AP203, Parasolid, or JT formats.
        /// </summary>
        public bool? WantSurface { get; set; }
        /// <summary>
        /// This "want" allows reading of 2D or 3D displayed layouts.
        /// </summary>
        public bool? WantView { get; set; }
        /// <summary>
        /// This "want" represents the projection of the Work Axis in the x-y plane when the work plane is specified. Superset of want-work-axis.
        /// </summary>
        public bool? WantWorkAxis { get; set; }
        /// <summary>
        /// This "want" allows input of work axis data.
        /// </summary>
        public bool? WantWorkPlane { get; set; }
        /// <summary>
        /// This "want" allows reading from and writing work points. The list of work points is limited to input work points.
        /// </summary>
        public bool? WantWorkPoint { get; set; }
        /// <summary>
        /// This, in association with all the entity-specific invisible wants, allows reading from and writing to invisible geometry elements contained in the high-fidelity TechDirect JSON source files.
        /// </summary>
        public bool? WantInvisible { get; set; }
        /// <summary>
        /// Must be set in combination with want="invisible" to read directly from the database any invisible camera objects.
        /// </summary>
        public bool? WantInvisibleCamera { get; set; }
        /// <summary>
        /// Must be set in combination with want="invisible" to read directly from the database any invisible curve.
        /// </summary>
        public bool? WantInvisibleCurve { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to be able to compute (and subsequently output to disk) all instances contained in a file.
        /// </summary>
        public bool? WantInvisibleInstance { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible light.
        /// </summary>
        public bool? WantInvisibleLight { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible pmi.
        /// </summary>
        public bool? WantInvisiblePMI { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible point.
        /// </summary>
        public bool? WantInvisiblePoint { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible polygon mesh.
        /// </summary>
        public bool? WantInvisiblePolygonMesh { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible sketch.
        /// </summary>
        public bool? WantInvisibleSketch { get; set; }
        /// <summary>
        /// Must be set in combination with want="invisible" to read directly from the database any invisible solids.
        /// </summary>
        public bool? WantInvisibleSolid { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible subdiv mesh.
        /// </summary>
        public bool? WantInvisibleSubdivMesh { get; set; }
        /// <summary>
        /// Must be set in combination with want-invisible to read directly from the database any invisible surface.
        /// </summary>
        public bool? WantInvisibleSurface { get; set; }
        /// <summary>
        /// Must be set in combination with want="invisible" to read directly from the database any invisible work entities.
        /// </summary>
        public bool? WantInvisibleWorkFeature { get; set; }

        /// <summary>
        /// This is the backing field for DebugOptions. It holds the assigned text exactly as given,
        /// even text that failed to parse.
        /// </summary>
        private string _debugOptions;
        /// <summary>
        /// This parameter gives freedom that output options are dynamically selected by users through advanced configuration of the CAD file, as if they are able to tag up output formats within the design model. Current supported values of this parameter are "xml" and "atfxz". A language parser specifically for this field in json will be needed on the client side (and its consumer) in order to extract debug output options from consumer outputting isntances.
        /// </summary>
        public string DebugOptions { 
            get 
            { 
                return this._debugOptions; 
            } 
            // The raw text is stored before it is parsed. If JObject.Parse throws on text that is
            // not a JSON object, DebugOptions still returns that text and DebugOutput stays null.
            set 
            {
                this._debugOptions = value;
                // DebugOutput is cleared on every assignment. A later value without a recognised
                // "debug-output" therefore never keeps the format chosen by an earlier one.
                this.DebugOutput = null;
                if (!string.IsNullOrEmpty(this._debugOptions))
                {
                    var joptions = JObject.Parse(this._debugOptions);
                    // Only a top-level "debug-output" key is looked at. Other keys in the parsed
                    // object are ignored.
                    if (joptions["debug-output"] != null)
                    {
                        // The value is lower-cased before the comparison, so
                        // {"debug-output":"XML"} yields "xml". Anything other than "atfxz" or
                        // "xml" is dropped without an error and leaves DebugOutput null.
                        var option = ((string)joptions["debug-output"]).ToLower();
                        if ((option == "atfxz") || (option == "xml"))
                        {
                            DebugOutput = option;
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// This is set only through the DebugOptions setter. ToJSON writes this parsed value as
        /// "debug-output", never the raw DebugOptions string, so no other content of DebugOptions
        /// reaches the output.
        /// </summary>
        internal string DebugOutput { get; private set;  }
        /// <summary>
        /// This builds a fresh object on each call. The class does not derive from Options, so
        /// nothing from a base serializer is merged in.
        /// </summary>
        public JObject ToJSON()
        {
            var json = new JObject();
            // Hierarchy values are mapped to explicit kebab-case strings, so NoGeometry becomes
            // "no-geometry", instead of using the enum name. A member added to Hierarchy without a
            // branch here produces no "hierarchy-option" key at all.
            if (HierarchyOption != null)
            {
                if (HierarchyOption == Hierarchy.All)
                {
                    json["hierarchy-option"] = "all";
                }
                else if (HierarchyOption == Hierarchy.NoGeometry)
                {
                    json["hierarchy-option"] = "no-geometry";
                }
                else if (HierarchyOption == Hierarchy.TopFileGeometry)
                {
                    json["hierarchy-option"] = "top-file-geometry";
                }
            }
            // A whitespace-only journal path or workflow ID counts as unset and is left out.
            if (!string.IsNullOrWhiteSpace(this.JournalPath))
            {
                json["journal-path"] = this.JournalPath;
            }
            if (!string.IsNullOrWhiteSpace(this.WorkflowId))
            {
                json["workflow-id"] = this.WorkflowId;
            }
            // Each "want" is written only when it has been set. A null flag leaves the key out
            // entirely, while an explicit false is written as false.
            if (this.WantAnimation != null)
            {
                json["want-animation"] = this.WantAnimation;
            }
            if (this.WantAssert != null)
            {
                json["want-assert"] = this.WantAssert;
            }
            if (this.WantCamera != null)
            {
                json["want-camera"] = this.WantCamera;
            }
            if (this.WantConfig != null)
            {
                json["want-config"] = this.WantConfig;
            }
            if (this.WantCoordSys != null)
            {
                json["want-coord-sys"] = this.WantCoordSys;
            }
            if (this.WantCurve != null)
            {
                json["want-curve"] = this.WantCurve;
            }
            if (this.WantMaterial != null)
            {
                json["want-material"] = this.WantMaterial;
            }
            if (this.WantPMI != null)
            {
                json["want-pmi"] = this.WantPMI;
            }
            if (this.WantPoint != null)
            {
                json["want-point"] = this.WantPoint;
            }
            if (this.WantPolygonMesh != null)
            {
                json["want-polygon-mesh"] = this.WantPolygonMesh;
            }
            if (this.WantSketchCurve != null)
            {
                json["want-sketch-curve"] = this.WantSketchCurve;
            }
            if (this.WantSketchPoint != null)
            {
                json["want-sketch-point"] = this.WantSketchPoint;
            }
            if (this.WantSolid != null)
            {
                json["want-solid"] = this.WantSolid;
            }
            if (this.WantSubdivMesh != null)
            {
                json["want-subdiv-mesh"] = this.WantSubdivMesh;
            }
            if (this.WantSurface != null)
            {
                json["want-surface"] = this.WantSurface;
            }
            if (this.WantView != null)
            {
                json["want-view"] = this.WantView;
            }
            if (this.WantWorkAxis != null)
            {
                json["want-work-axis"] = this.WantWorkAxis;
            }
            if (this.WantWorkPlane != null)
            {
                json["want-work-plane"] = this.WantWorkPlane;
            }
            if (this.WantWorkPoint != null)
            {
                json["want-work-point"] = this.WantWorkPoint;
            }
            if (this.WantInvisible != null)
            {
                json["want-invisible"] = this.WantInvisible;
            }
            if (this.WantInvisibleCamera != null)
            {
                json["want-invisible-camera"] = this.WantInvisibleCamera;
            }
            if (this.WantInvisibleCurve != null)
            {
                json["want-invisible-curve"] = this.WantInvisibleCurve;
            }
            if (this.WantInvisibleInstance != null)
            {
                json["want-invisible-instance"] = this.WantInvisibleInstance;
            }
            if (this.WantInvisibleLight != null)
            {
                json["want-invisible-light"] = this.WantInvisibleLight;
            }
            if (this.WantInvisiblePMI != null)
            {
                json["want-invisible-pmi"] = this.WantInvisiblePMI;
            }
            if (this.WantInvisiblePoint != null)
            {
                json["want-invisible-point"] = this.WantInvisiblePoint;
            }
            if (this.WantInvisiblePolygonMesh != null)
            {
                json["want-invisible-polygon-mesh"] = this.WantInvisiblePolygonMesh;
            }
            if (this.WantInvisibleSketch != null)
            {
                json["want-invisible-sketch"] = this.WantInvisibleSketch;
            }
            if (this.WantInvisibleSolid != null)
            {
                json["want-invisible-solid"] = this.WantInvisibleSolid;
            }
            if (this.WantInvisibleSubdivMesh != null)
            {
                json["want-invisible-subdiv-mesh"] = this.WantInvisibleSubdivMesh;
            }
            if (this.WantInvisibleSurface != null)
            {
                json["want-invisible-surface"] = this.WantInvisibleSurface;
            }
            if (this.WantInvisibleWorkFeature != null)
            {
                json["want-invisible-work-feature"] = this.WantInvisibleWorkFeature;
            }
            if (!string.IsNullOrEmpty(this.DebugOutput))
            {
                json["debug-output"] = this.DebugOutput;
            }
            return json;
        }

        /// <summary>
        /// This is not an override because the class has no base Validate. It is not reached
        /// through the Options validation of the producer or consumer.
        /// </summary>
        public void Validate()
        {
            // JournalPath must name an existing directory, so a path to an existing file fails
            // this check. A blank or whitespace-only path skips the check.
            if ((!string.IsNullOrWhiteSpace(this.JournalPath)) && (!System.IO.Directory.Exists(this.JournalPath)))
            {
                throw new ValidationException("ProcessorOptions: path specified for \"JournalPath\" must exist.");
            }
        }
    }

    #endregion

    #region SAT Format
    /// <summary>
    /// These are consumer options for writing SAT files. OutputFolder is required by both Validate
    /// and ToJSON. All other settings are optional and omitted when null.
    /// </summary>
    public class SATConsumerOptions : ConsumerOptions
    {
        /// <summary>
        /// Member values equal the version numbers (SAT7 = 7, ASM230 = 230). ToJSON serializes the
        /// name, though, so renaming a member changes the emitted value.
        /// </summary>
        public enum SATVersionEnum
        {
            SAT7 = 7,
            ASM218 = 218,
            ASM219 = 219,
            ASM220 = 220,
            ASM221 = 221,
            ASM222 = 222,
            ASM223 = 223,
            ASM224 = 224,
            ASM225 = 225,
            ASM226 = 226,
            ASM227 = 227,
            ASM228 = 228,
            ASM229 = 229,
            ASM230 = 230
        }

        /// <summary>
        /// Initialize a new instance of SATConsumerOptions.
        /// </summary>
        public SATConsumerOptions() { this.Type = FormatType.SAT; }

        /// <summary>
        /// The folder the SAT files are written to.
        /// </summary>
        public string OutputFolder { get; set; }

        /// <summary>
        /// The version of SAT to produce. By default, will produce the content used to save the file.
        /// </summary>
        public SATVersionEnum? SATVersion { get; set; }

        /// <summary>
        /// Whether or not to set the version to current.
        /// </summary>
        public bool? SetVersionToCurrent { get; set; }
        /// <summary>
        /// Whether or not to set file flavor to binary.
        /// </summary>
        public bool? IsBinary { get; set; }

        /// <summary>
        /// Disable the split and merge of edges that are redundant and cause additional file size and memory overhead for consumption when enabled; only applicable to tessellated edges
        /// </summary>
        public bool? DisableEdgeSplitAndMerge { get; set; }
        /// <summary>
        /// Disable the split and merge of faces that are redundant and handle file size and memory overhead for consumption when enabled
        /// </summary>
        public bool? DisableFaceSplitAndMerge { get; set; }

        /// <summary>
        /// This is emitted as "allow-blend-surface-creation" only when set.
        /// </summary>
        public bool? AllowBlendSurfaceCreation { get; set; }
        /// <summary>
        /// Whether or not to consume debug parameters contained in SAT-format custom properties; e.g. "PATTERN_FILE_OUTPUT".
        /// </summary>
        public bool? WantProECustomAttribute { get; set; }

        /// <summary>
        /// Whether or not to override a model's styles with existing material styles.
        /// </summary>
        public bool? WantOverrideStyleWithMaterialStyle { get; set; }
        /// <summary>
        /// Whether or not to allow multi-body consumption.
        /// </summary>
        public bool? AllowMultiBodyConsumption { get; set; }

        /// <inheritdoc/>
        public override JObject ToJSON()
        {
            var json = base.ToJSON();
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                throw new JSONSerializeException("Output folder is required in consumer options.");
            }
            json["output-folder"] = this.OutputFolder;
            if (SATVersion != null)
            {
                // The version is written by enum name, so ASM220 becomes the string "ASM220" and
                // not the number 220 the member is assigned.
                json["sat-version"] = this.SATVersion.ToString();
            }
            if (SetVersionToCurrent != null)
            {
                json["set-version-to-current"] = this.SetVersionToCurrent;
            }

            if (IsBinary != null)
            {
                json["is-binary"] = this.IsBinary;
            }

            if (this.DisableEdgeSplitAndMerge != null)
            {
                json["disable-edge-split-and-merge"] = this.DisableEdgeSplitAndMerge;
            }

            if (this.DisableFaceSplitAndMerge != null)
            {
                json["disable-face-split-and-merge"] = this.DisableFaceSplitAndMerge;
            }

            if (this.AllowBlendSurfaceCreation != null)
            {
                json["allow-blend-surface-creation"] = this.AllowBlendSurfaceCreation;
            }

            if (this.WantProECustomAttribute != null)
            {
                json["want-pro-e-custom-attribute"] = this.WantProECustomAttribute;
            }

            // The JSON key is spelled "want-override-styles-with-material-styles", unlike the
            // property name. Keep the key as written if the property is renamed.
            if (this.WantOverrideStyleWithMaterialStyle != null)
            {
                json["want-override-styles-with-material-styles"] = this.WantOverrideStyleWithMaterialStyle;
            }

            if (this.AllowMultiBodyConsumption != null)
            {
                json["allow-multi-body-consumption"] = this.AllowMultiBodyConsumption;
            }
            return json;
        }

        /// <inheritdoc/>
        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                throw new ValidationException("SATConsumerOptions: property \"OutputFolder\" is required.");
            }
        }
    }
    #endregion

    #region SAT Producer Options
    /// <summary>
    /// Producer options specific to producing the SAT file format.
    /// </summary>
    public class SATProducerOptions : ProducerOptions
    {
        /// <summary>
        /// The list starts empty, but the list constructor can assign null. ToJSON and Validate
        /// guard against both.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();

        /// <summary>
        /// Initialize a new instance of SATProducerOptions.
        /// </summary>
        public SATProducerOptions() { this.Type = FormatType.SAT; }

        /// <summary>
        /// Initialize a new instance of SATProducerOptions.
        /// </summary>
        /// <param name="sources">List of sources.</param>
        public SATProducerOptions(List<Source> sources) { this.Type = FormatType.SAT; this.Sources = sources; }
        /// <summary>
        /// In case a SAT file has no length unit specified. This should never happen, but just in case.
        /// </summary>
        public UnitType? BackUpPartLengthUnit { get; set; }
        /// <summary>
        /// Length unit of geometry across the whole file. This should match the original model's length unit if specified.
        /// </summary>
        public UnitType? OverrideLengthUnit { get; set; }
        /// <summary>
        /// Whether or not to restore insecure ASM files loaded during the data translation process to a secure mode
        /// </summary>
        public bool? WantRestoreInsecureASMFiles { get; set; }

        /// <inheritdoc/>
        public override JObject ToJSON()
        {
            var json = base.ToJSON();
            // Serialization refuses a null or empty source list even without a prior Validate
            // call.
            if ((Sources == null) || (Sources.Count == 0))
            {
                throw new JSONSerializeException("Options must contain at least one source.");
            }
            json["sources"] = Utilities.ToJArray(Sources);
            // Both unit options are written by enum name and only when set.
            if (this.BackUpPartLengthUnit != null)
            {
                json["back-up-part-length-unit"] = this.BackUpPartLengthUnit.ToString();
            }
            if (this.OverrideLengthUnit != null)
            {
                json["override-length-unit"] = this.OverrideLengthUnit.ToString();
            }
            if (this.WantRestoreInsecureASMFiles != null)
            {
                json["want-restore-insecure-asm-files"] = this.WantRestoreInsecureASMFiles;
            }
            return json;
        }

        /// <inheritdoc/>
        public override void Validate()
        {
            if ((Sources == null) || (Sources.Count == 0))
            {
                throw new ValidationException($"SATProducerOptions: property \"Sources\" is required.");
            }
            foreach (Source s in this.Sources)
            {
                if (!System.IO.File.Exists(s.Name))
                {
                    throw new ValidationException($"SATProducerOptions: cannot find file \"{s.Name}\"");
                }
                // A source is accepted only when its name maps to FormatType.SAT. Existence is
                // checked first, and the first failing source throws.
                if (Utilities.ToDataFormat(s.Name) != FormatType.SAT)
                {
                    throw new ValidationException($"SATProducerOptions: file \"{s.Name}\" does not appear to be an SAT file.");
                }
            }
        }
    }
    #endregion

    #region STEP Format
    /// <summary>
    /// Options for producing a TechDirect high-fidelity JSON document that are specific to consuming STEP files.
    /// </summary>
    public class STEPConsumerOptions : ConsumerOptions
    {
        /// <summary>
        /// The semantic content of the "geometric set" option can be converted in one of three ways when making it available for viewing.
        /// </summary>
        public enum GeometricSetConsumption
        {
            /// <summary>
            /// The default option. Geometry in a geometry set will surface as "SketchCurveEntityGroup" or "SketchPointEntityGroup" under a file.
            /// </summary>
            ToGeometrySet = 0,
            /// <summary>
            /// Geometry will surface under the relevant "EntityGroups:, downstream from the file level, with names of the layers.
            /// </summary>
            ToLayer,
            /// <summary>
            /// Every geometry in a geometry set is a new attributed group named after the geometric set's ID.
            /// </summary>
            ToGroup
        }

        /// <summary>
        /// Gets or sets the consumption option for the geometric set.
        /// </summary>
        /// <value>
        /// The place that geometries in a <see cref="GeometricSetConsumption"/> will be written to.
        /// </value>
        public GeometricSetConsumption? ConsumeGeometricSet { get; set; }

        /// <summary>
        /// The version of STEP Application Protocol implemented by the translator.
        /// </summary>
        public enum ApplicationProtocol
        {
            /// <summary>
            /// Member values equal the AP number, which is what ToJSON sends as
            /// "application-protocol".
            /// </summary>
            AP203 = 203,
            AP214 = 214,
            AP242 = 242
        }

        /// <summary>
        /// Initialize a new instance of STEPConsumerOptions.
        /// </summary>
        public STEPConsumerOptions() { this.Type = FormatType.STEP; }

        /// <summary>
        /// The folder the STEP files are written to.
        /// </summary>
        public string OutputFolder { get; set; }

        /// <summary>
        /// Authorization string declared in STEP header.
        /// </summary>
        public string Authorization { get; set; }
        /// <summary>
        /// Author string declared in STEP header.
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// Organization string declared in STEP header.
        /// </summary>
        public string Organization { get; set; }
        /// <summary>
        /// The STEP AP that will be declared in the writed STEP file.
        /// </summary>
        public ApplicationProtocol? AppProtocol { get; set; }
        /// <summary>
        /// Create the assembly nesting in STEP to retain assembly reuse.
        /// </summary>
        public bool? KeepNesting { get; set; }
        /// <summary>
        /// Originating system declared during the consume process.
        /// </summary>
        public string OriginatingSystem { get; set; }
        /// <summary>
        /// Controls whether to write LENGTH_MEASURE in STEP file in the form of "0.033333333333333333." instead of "0.033333333333333331.".
        /// </summary>
        public bool? WantCompression { get; set; }
        /// <summary>
        /// Controls whether always split periodic surfaces, or only when needed to keep surface parameterization consistent with the curves parameterization in the topology. Split periodic surfaces can serve as seams for a geometry generator.
        /// </summary>
        public bool? SplitAllPeriodicSurfaces { get; set; }
        /// <summary>
        /// Controls the format used when producing a STEP file from an asm representation. If AP242 is set, the assembly will be produced at the top-level with structural shallow nesting.
        /// </summary>
        public bool? FlattenAssembly { get; set; }
        /// <summary>
        /// Controls whether to write layer data in either STEP or IGES files.
        /// </summary>
        public bool? WantLayer { get; set; }
        /// <summary>
        /// Tolerance specified for STEP/IGES output. If not specified, STEP/IGES files' default linear resolution (in meters) * "100" will be used. Tolerance range supported is: "1.0E-5 <= tolerance > 1.0E+8".
        /// </summary>
        public double? Tolerance { get; set; }

        /// <inheritdoc/>
        public override JObject ToJSON()
        {
            // Base fields are serialized first and the STEP keys are added on top. A key written
            // here replaces any same-named key from the base.
            var json = base.ToJSON();
            // ToJSON repeats the OutputFolder check from Validate. Serializing an instance that
            // was never validated still fails with JSONSerializeException instead of emitting
            // options without an output folder.
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                throw new JSONSerializeException("Output folder is required in consumer options.");
            }
            json["output-folder"] = this.OutputFolder;
            if (this.WantLayer != null)
            {
                json["want-layer"] = this.WantLayer;
            }
            if (this.Tolerance != null)
            {
                // The tolerance is passed through as a JSON number with no range test in this
                // class.
                json["tolerance"] = this.Tolerance;
            }
            // Header strings are tested only for null, so an empty string is still written.
            // OutputFolder, by contrast, is rejected when blank or whitespace-only.
            if (this.Authorization != null)
            {
                json["authorization"] = this.Authorization;
            }
            if (this.Author != null)
            {
                json["author"] = this.Author;
            }
            if (this.Organization != null)
            {
                json["organization"] = this.Organization;
            }
            if (this.AppProtocol != null)
            {
                // The application protocol is written as its integer value, so AP242 becomes 242.
                // The other enums in this file are written by name, except the two integer casts
                // in EditableUnitScaleSetting.
                json["application-protocol"] = (int)this.AppProtocol.Value;
            }
            if (this.OriginatingSystem != null)
            {
                json["originating-system"] = this.OriginatingSystem;
            }
            if (this.ConsumeGeometricSet != null)
            {
                // Geometric set consumption is written by name, so ToLayer becomes "ToLayer", even
                // though the members also carry integer values starting at 0.
                json["consume-geometric-set"] = this.ConsumeGeometricSet.ToString();
            }
            if (this.KeepNesting != null)
            {
                json["keep-nesting"] = this.KeepNesting;
            }
            if (this.WantCompression != null)
            {
                json["want-compression"] = this.WantCompression;
            }
            if (this.SplitAllPeriodicSurfaces != null)
            {
                json["split-all-periodic-surfaces"] = this.SplitAllPeriodicSurfaces;
            }
            if (this.FlattenAssembly != null)
            {
                json["flatten-assembly"] = this.FlattenAssembly;
            }
            return json;
        }

        /// <inheritdoc/>
        public override void Validate()
        {
            // Only the presence of OutputFolder is checked. The folder itself is not required to
            // exist.
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                throw new ValidationException("STEPConsumerOptions: property \"OutputFolder\" is required.");
            }
        }
    }
    #endregion
}
