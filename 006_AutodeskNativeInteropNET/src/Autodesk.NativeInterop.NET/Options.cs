/*
 * Base for format-specific option classes: subclasses implement Validate and can extend ToJSON,
 * whose base form only emits the format's "type" string. ToString returns that JSON text.
 */
using Newtonsoft.Json.Linq;
namespace Autodesk.NativeInterop
{
    public abstract class Options
    {
        /// <summary>
        /// Aliases share the value of their target, so BREP and BREPAPI serialize to the same
        /// string.
        /// </summary>
        public enum FormatType
        {
            Unknown = 0,
            ATFX,
            DX,
            DX_UPDATE,
            GLTF,
            IFC,
            INVENTORFILE,
            MULTI,
            STEP,
            SVF,
            TTMESH,
            OBJ,
            XML,
            SAT,
            USD,
            MESHAPI,
            BREPAPI,
            QUERY_debugchecksum,
            QUERY_boundingbox,
            BREP = BREPAPI,
            MESH = MESHAPI,
            BOUNDINGBOX = QUERY_boundingbox,
            DEBUGCHECKSUM = QUERY_debugchecksum,
            DXUpdate = DX_UPDATE,
            InventorFile = INVENTORFILE
        }

        public abstract void Validate();

        public FormatType Type { get; set; } = FormatType.Unknown;
        public virtual JObject ToJSON()
        {
            // Type defaults to Unknown, so ToJSON and ToString throw until a subclass or caller
            // sets it.
            if (Type == FormatType.Unknown) throw new JSONSerializeException("Cannot serialize with unknown data format.");
            JObject json = new()
            {
                ["type"] = Utilities.ToStringRep(Type)
            };
            return json;
        }

        public override string ToString()
        {
            return ToJSON().ToString();
        }
    }

    public abstract class InputOptions : Options
    {
    }

    public abstract class OutputOptions : Options
    {

    }
}
