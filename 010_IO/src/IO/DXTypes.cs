using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    namespace IO
    {
        namespace JSON
        {
            /// <summary>
            /// This class returns the schema typeIds based on the currently set schema
            /// </summary>
            public static class DXTypes
            {
                /// <summary>
                /// Every SchemaVersion that Schema can be set to needs an entry here. Ids indexes
                /// this map directly, so an unmapped version throws KeyNotFoundException.
                /// </summary>
                private static readonly Dictionary<SchemaVersion, TypeIds> typesMap =
                    new Dictionary<SchemaVersion, TypeIds>()
                    {
                        { SchemaVersion.V1, new TypeIdsV1() },
                        { SchemaVersion.V2, new TypeIdsV2() },
                    };

                /// <summary>
                /// Until Schema is assigned, V1 type ids are used.
                /// </summary>
                private static SchemaVersion schema = SchemaVersion.V1;

                /// <summary>
                /// Get and set the current schema version.
                /// </summary>
                public static SchemaVersion Schema
                {
                    get { return schema; }
                    set
                    {
                        // The new version is stored before InitMap runs, so anything InitMap reads
                        // through Schema already sees it.
                        schema = value;
                        ObjectFactory.InitMap();
                    }
                }

                /// <summary>
                /// Returns the ids manager for the current schema
                /// </summary>
                public static TypeIds Ids
                {
                    get { return typesMap[Schema]; }
                }
            }
        }
    }
}
