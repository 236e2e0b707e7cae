using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI;


namespace Autodesk.GeometryUtilities.SDK
{
    // This static class acts a container for the JSON serializer(s) of Style information

    public static class StyleSerializer
    {
        /// <summary>
        /// This returns a string containing a JSON object whose values are populated
        /// from the given: StyleInfo object that this method is applied to. This method is fluent; style.ToJson()...
        /// </summary>
        /// <param name="styleInfo">StyleInfo object to pull values from to create JSON for.</param>
        /// <returns>String str seralized from JSON object created from styleInfo</returns>
        public static string ToJSONString(this StyleInfo styleInfo)
        {
            // JToken.ToString() emits indented JSON.
            return ToJSON(styleInfo).ToString();
        }

        /// <summary>
        /// This returns a JSON object whose values are populated from the styleInfo object
        /// that this method is applied to. This method is fluent; style.ToJson()...
        /// </summary>
        /// <param name="styleInfo">StyleInfo object to pull values from to create JSON for.</param>
        /// <returns>JSON object seralized from styleInfo</returns>
        public static JObject ToJSON(this StyleInfo styleInfo)
        {
            JObject json = new JObject();
            json["style-id"] = styleInfo.RenderStyleId;
            // Any UsedFor other than BODY_COLOR is written as FACE_COLOR.
            if (styleInfo.UsedFor == ColorSourceType.BODY_COLOR)
            {
                json["used-for"] = "BODY_COLOR";
            }
            else
            {
                json["used-for"] = "FACE_COLOR";
            }
            json["color"] = new JObject
            {
                ["red"] = styleInfo.DiffuseColor.Red,
                ["green"] = styleInfo.DiffuseColor.Green,
                ["blue"] = styleInfo.DiffuseColor.Blue,
                ["alpha"] = styleInfo.DiffuseColor.Alpha
            };
            // A null Transparency is written as -1 so the key is always present.
            json["transparency"] = styleInfo.Transparency ?? -1;
            return json;
        }
    }


    // This class is an internal helper class only for use by the BodyInfo class in this package.
    // It should not be considered part of the public API that this file provides.

    class StyleInfoComparer : System.Collections.Generic.IEqualityComparer<StyleInfo>
    {
        public bool Equals(StyleInfo x, StyleInfo y)
        {
            // Equality ignores every field but RenderStyleId, compared trimmed and lowercased. A
            // null RenderStyleId throws here. GetHashCode applies the same normalization, so equal
            // styles always hash alike.
            return x.RenderStyleId.Trim().ToLower().Equals(y.RenderStyleId.Trim().ToLower());
        }

        public int GetHashCode(StyleInfo obj)
        {
            return obj.RenderStyleId.Trim().ToLower().GetHashCode();
        }
    }


}
