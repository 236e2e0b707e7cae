/*
 * Holds an object's 3D transformation matrix and converts it to and from two JSON layouts: a
 * versioned change-set form and an APS form. Each parse path fills a Math.Matrix3d helper from a
 * "matrixRepresentation" node and copies its Data into Matrix, while each write path wraps Matrix
 * in a fresh helper and nests the helper's output under "transformation". Any parse failure is
 * rethrown as JSONParseException with the original as inner exception, and change-set parsing
 * first rejects versions other than 1.0.0 and 2.0.0 with JSONVersionException. Equality compares
 * only the matrices.
 */
using System;
using System.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;
using PA = Autodesk.GeometryUtilities.PrimitivesAPI;
using JSON = Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// Class for storing and interpreting an object's transformation JSON.
    /// </summary>
    public class TransformationComponent : Base
    {
        #region ---------- Values -------------------------------
        /// <summary>
        /// The 3d transformation matrix.
        /// </summary>
        public PA.Matrix3d Matrix { get; private set; } = new PA.Matrix3d();
        #endregion ---------- Values ----------------------------

        //---------- Constructors ------------------------
        #region ---------- Constructors -------------------------
        public TransformationComponent() : base()
        {
        }
        /// <summary>
        /// Constructor to create from a matrix.
        /// </summary>
        /// <param name="matrix">The Matrix3d to use.</param>
        public TransformationComponent(PA.Matrix3d matrix)
        {
            // A null argument yields an identity transform rather than a null Matrix.
            Matrix = matrix ?? PA.Matrix3d.Identity;
        }
        /// <summary>
        /// Constructor to create from a json string.
        /// </summary>
        /// <param name="json">The json string to interpret.</param>
        public TransformationComponent(string json)
        {
            Parse(json);
        }
        /// <summary>
        /// Constructor to create from a JSON string (built into a JToken) for the Component.
        /// </summary>
        /// <param name="version">The verion.</param>
        /// <param name="jsonToken">The JSON for the Component as a JToken.</param>
        public TransformationComponent(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }
        #endregion ---------- Constructors ----------------------

        //---------- JSON Overloads ----------------------
        #region ---------- JSON Overloads -------------------------
        public override JSON.TypeId TypeId
        {
            get
            {
                // The type id is constant and does not depend on the matrix values.
                return JSON.DXTypes.Ids.TransformationComponent;
            }
        }
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            //Supports 1.0.0 and 2.0.0
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    //Transformation
                    var transformBase = ((JObject)jsonToken["transformation"]).LookupTypedProperty(JSON.DXTypes.Ids.Matrix3d);
                    var matrix3d = new Math.Matrix3d(transformBase.version, transformBase.jsonToken["matrixRepresentation"]);
                    // Matrix is assigned only after the helper has parsed, so a failure leaves the
                    // previous matrix in place.
                    Matrix = matrix3d.Data;
                }
                catch (Exception ex)
                {
                    // A missing "transformation" key, a non-object token or an absent Matrix3d
                    // entry all end up here.
                    throw new JSONParseException("Error parsing \"" + GetType().Name + "\" JSON.", ex);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + GetType().Name + "\" JSON.");
            }
        }
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // The helper is only a serializer for the current matrix; it is created on every call.
            var matrix3d = new Math.Matrix3d() { Data = Matrix };
            return new JObject
            {
                ["transformation"] = new JObject
                {
                    {
                        JSON.DXTypes.Ids.Matrix3d.FullId,
                        new JObject
                        {
                            ["matrixRepresentation"] = matrix3d.ToChangeSetJSON()
                        }
                    }
                },
            }.ConditionallyType(TypeId, includeTypeId);
        }
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                var matrix3d = new Math.Matrix3d();
                // The APS form carries no typed key and no version: the matrix sits directly at
                // transformation.matrixRepresentation.
                matrix3d.ParseAPSJSON(jsonToken["transformation"]["matrixRepresentation"]);
                Matrix = matrix3d.Data;
            }
            catch (Exception ex)
            {
                throw new JSONParseException("Error parsing \"" + GetType().Name + "\" JSON.", ex);
            }
        }
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            var matrix3d = new Math.Matrix3d() { Data = Matrix };
            return new JObject
            {
                ["transformation"] = new JObject
                {
                    ["matrixRepresentation"] = matrix3d.ToAPSJSON()
                },
            }.ConditionallyType(TypeId, includeTypeId);
        }
        #endregion ---------- JSON Overloads ----------------------

        //---------- Equals Overloads --------------------
        #region ---------- Equals Overloads -------------------------
        public override bool Equals(object obj)
        {
            var ob = obj as TransformationComponent;
            // This covers both a null argument and an object of another type.
            if (ob == null)
            {
                return false;
            }
            return Matrix.Equals(ob.Matrix);
        }

        #endregion ---------- Equals Overloads ----------------------
    }
}
