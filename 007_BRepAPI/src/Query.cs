using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.NativeInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryToolkit;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    #region Query
    /// <summary>
    /// Bounding-box queries through the geometry toolkit. Each call makes one toolkit run and
    /// parses its JSON reply.
    /// </summary>
    public static class Query
    {
        #region Public Methods

        /// <summary>
        /// Returns the box of brepBody, or null when the reply lacks a usable box. Seams are added
        /// to brepBody first, so the body is modified even if the query then fails.
        /// </summary>
        public static Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d GetBoundingBox(Body brepBody, BoundingBox3d.BoundingBoxType boundingBoxType = default)
        {
            if (brepBody == null)
                throw new ArgumentNullException("brepBody");

            // Add seams for periodic faces BEFORE serialization
            SeamBuilder.AddSeamsForPeriodicFaces(brepBody);

            // Step 1 - Determine memory-mapped file name
            string fileName = BRepBinarySerializer.GetMemoryMappedFileName(brepBody);

            // Step 2 - Serialize the BRep body into memory-mapped file
            BRepBinarySerializer.SerializeToMemoryMappedFile(brepBody, fileName);

            // Serialization happens before the try. From here on, the finally releases the input
            // mapping on every path.
            try
            {
                // Create a list of Sources from the file names collected in PartFullPaths
                Source source = new Source { Name = fileName };
                List<Source> sources = new List<Source>();
                sources.Add(source);
                // Use this List to set the Source property of an SATOutputOptions object.
                BREPAPIInputOptions inOptions =
                    new BREPAPIInputOptions
                    {
                        Sources = sources
                    };

                BoundingBoxOutputOptions outOptions =
                    new BoundingBoxOutputOptions
                    {
                        BoundingBoxType = boundingBoxType
                    };

                string resultString = null;

                // Run the BRepAPI Toolkit using our inOptions and outOptions
                // Result of the call is a string that goes away on exiting the method.
                if (!RunGeometryToolkit(inOptions, outOptions, ref resultString))
                {
                    throw new ToolkitException("Error in RunGeometryToolkit");
                }

                // Parse the JSON string into the JObject.
                JObject jsonObject = JObject.Parse(resultString);

                // The reply is keyed by the mapped-file name. Errors come under name +
                // "_ToolkitError", and the result comes under the name itself.
                if (jsonObject.HasValues)
                {
                    // First key is the name of the inout BREP
                    var inputKey = fileName;
                    // Check for error using same key with _ToolkitError string appended
                    var errorKey = inputKey + "_ToolkitError";
                    if (jsonObject != null && jsonObject.ContainsKey(errorKey))
                    {
                        throw new ToolkitException(jsonObject[errorKey]?.ToString() ?? "Unknown error");
                    }

                    // next get the result node for the input
                    if (jsonObject.ContainsKey(inputKey))
                    {
                        JToken resultNode = jsonObject[inputKey];
                        if (resultNode != null && resultNode.HasValues)
                        {
                            // Extract the boundingBox and rotationTransform nodes and parse them
                            JToken boundingBoxNode = resultNode["boundingBox"];
                            // boundingBox holds a JSON document as a string, so it is parsed a
                            // second time. A value of any other JSON type leads to null.
                            if (boundingBoxNode != null && boundingBoxNode.Type == JTokenType.String)
                            {
                                // Parse the boundingBox string: an object holding "min" and "max" arrays
                                JObject boundingBoxObj = JObject.Parse(boundingBoxNode.ToString());
                                JToken minArray = boundingBoxObj["min"];
                                JToken maxArray = boundingBoxObj["max"];

                                if (minArray != null && maxArray != null)
                                {
                                    Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d boundingBox3d = new Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d();
                                    // min and max each need at least three numeric entries. A
                                    // shorter array throws, and that is rethrown as
                                    // ToolkitException.
                                    boundingBox3d.Min = new Autodesk.GeometryUtilities.PrimitivesAPI.Point3d(minArray[0].Value<double>(), minArray[1].Value<double>(), minArray[2].Value<double>());
                                    boundingBox3d.Max = new Autodesk.GeometryUtilities.PrimitivesAPI.Point3d(maxArray[0].Value<double>(), maxArray[1].Value<double>(), maxArray[2].Value<double>());

                                    // Extract boundingBoxType if present
                                    JToken boundingBoxTypeNode = boundingBoxObj["boundingBoxType"];
                                    if (boundingBoxTypeNode != null && boundingBoxTypeNode.Type == JTokenType.String)
                                    {
                                        string typeString = boundingBoxTypeNode.ToString();
                                        // Enum.TryParse is case-sensitive here and also accepts
                                        // numeric strings. An unrecognized name keeps whatever
                                        // Type the BoundingBox3d constructor set.
                                        if (Enum.TryParse<Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d.BoundingBoxType>(typeString, out var parsedType))
                                        {
                                            boundingBox3d.Type = parsedType;
                                        }
                                    }

                                    // Extract rotationTransform if present
                                    JToken rotationTransformNode = boundingBoxObj["rotationTransform"];
                                    if (rotationTransformNode != null)
                                    {
                                        // A malformed matrix gives null and leaves
                                        // RotationTransform untouched instead of failing the
                                        // query.
                                        Autodesk.GeometryUtilities.PrimitivesAPI.Matrix3d matrix = ParseMatrix3dFromJson(rotationTransformNode);
                                        if (matrix != null)
                                        {
                                            boundingBox3d.RotationTransform = matrix;
                                        }
                                    }

                                    return boundingBox3d;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the ToolkitExceptions thrown above, so callers
                // always see the "Error in GetBoundingBox" prefix.
                throw new ToolkitException($"Error in GetBoundingBox: {ex.Message}", ex);
            }
            finally
            {
                // Cleanup resources
                BRepBinarySerializer.DisposeMemoryMappedFile(fileName);
            }

            // Reached when the reply is empty or lacks the result node, the box string, min or
            // max.
            return null;
        }

        /// <summary>
        ///  Returns the bounding box for the BRep Body. When SAT file name is provided instead of SAT body
        /// </summary>
        /// <param name="asmFileName">Source for the Brep Data</param>
        /// <returns></returns>
        public static Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d GetBoundingBox(string asmFileName, BoundingBox3d.BoundingBoxType boundingBoxType = default)
        {
            // Whitespace-only names are rejected as well as null.
            if (string.IsNullOrWhiteSpace(asmFileName))
                throw new ArgumentNullException("asmFileName");

            // Create a list of Sources from the file names collected in PartFullPaths
            Source source = new Source { Name = asmFileName };
            List<Source> sources = new List<Source>();
            sources.Add(source);
            SATInputOptions inOptions =
                new SATInputOptions
                {
                    Sources = sources,
                };

            BoundingBoxOutputOptions outOptions = new BoundingBoxOutputOptions
            {
                BoundingBoxType = boundingBoxType
            };
            try
            {
                string resultString = null;

                // Run the BRepAPI Toolkit using our inOptions and outOptions
                // Result of the call is a string that goes away on exiting the method.
                if (!RunGeometryToolkit(inOptions, outOptions, ref resultString))
                {
                    throw new ToolkitException("Error in RunGeometryToolkit");
                }

                // Parse the JSON string into the JObject.
                JObject jsonObject = JObject.Parse(resultString);

                // Keyed by asmFileName exactly as passed: errors come under asmFileName +
                // "_ToolkitError" and the result under asmFileName.
                if (jsonObject.HasValues)
                {
                    // First key is the name of the inout SAT
                    var fileKey = asmFileName;
                    // Check for error using the same key with _ToolkitError string appended to it
                    var errorKey = fileKey + "_ToolkitError";
                    if (jsonObject != null && jsonObject.ContainsKey(errorKey))
                    {
                        // This MeshException is caught below and rewrapped as ToolkitException
                        // like every other error.
                        throw new MeshException(jsonObject[errorKey]?.ToString() ?? "Unknown error");
                    }

                    // next get the result node for the input
                    if (jsonObject.ContainsKey(fileKey))
                    {
                        JToken resultNode = jsonObject[fileKey];
                        if (resultNode != null && resultNode.HasValues)
                        {
                            // Extract the boundingBox and rotationTransform nodes and parse them
                            JToken boundingBoxNode = resultNode["boundingBox"];
                            if (boundingBoxNode != null && boundingBoxNode.Type == JTokenType.String)
                            {
                                // Parse the boundingBox string: an object holding "min" and "max" arrays
                                JObject boundingBoxObj = JObject.Parse(boundingBoxNode.ToString());
                                JToken minArray = boundingBoxObj["min"];
                                JToken maxArray = boundingBoxObj["max"];

                                if (minArray != null && maxArray != null)
                                {
                                    Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d boundingBox3d = new Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d();
                                    boundingBox3d.Min = new Autodesk.GeometryUtilities.PrimitivesAPI.Point3d(minArray[0].Value<double>(), minArray[1].Value<double>(), minArray[2].Value<double>());
                                    boundingBox3d.Max = new Autodesk.GeometryUtilities.PrimitivesAPI.Point3d(maxArray[0].Value<double>(), maxArray[1].Value<double>(), maxArray[2].Value<double>());

                                    // Extract boundingBoxType if present
                                    JToken boundingBoxTypeNode = boundingBoxObj["boundingBoxType"];
                                    if (boundingBoxTypeNode != null && boundingBoxTypeNode.Type == JTokenType.String)
                                    {
                                        string typeString = boundingBoxTypeNode.ToString();
                                        if (Enum.TryParse<Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d.BoundingBoxType>(typeString, out var parsedType))
                                        {
                                            boundingBox3d.Type = parsedType;
                                        }
                                    }

                                    // Extract rotationTransform if present
                                    JToken rotationTransformNode = boundingBoxObj["rotationTransform"];
                                    if (rotationTransformNode != null)
                                    {
                                        Autodesk.GeometryUtilities.PrimitivesAPI.Matrix3d matrix = ParseMatrix3dFromJson(rotationTransformNode);
                                        if (matrix != null)
                                        {
                                            boundingBox3d.RotationTransform = matrix;
                                        }
                                    }

                                    return boundingBox3d;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ToolkitException($"Error in GetBoundingBox: {ex.Message}", ex);
            }

            // Reached when the reply is empty or lacks the result node, the box string, min or
            // max.
            return null;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Parses a Matrix3d from JSON. Expects either a 2D array or an object with "elements" field.
        /// </summary>
        /// <param name="jsonToken">JSON token containing the matrix</param>
        /// <returns>Parsed Matrix3d or null if parsing fails</returns>
        private static Autodesk.GeometryUtilities.PrimitivesAPI.Matrix3d ParseMatrix3dFromJson(JToken? jsonToken)
        {
            // Accepts a bare array or an object with an "elements" array. Any other token type, a
            // count other than 16, or any exception while reading, such as a non-numeric entry,
            // returns null.
            try
            {
                Autodesk.GeometryUtilities.PrimitivesAPI.Matrix3d matrix = new Autodesk.GeometryUtilities.PrimitivesAPI.Matrix3d();

                // Try to get "elements" array from object or use array directly
                JArray? elementsArray = null;
                if (jsonToken.Type == JTokenType.Array)
                {
                    elementsArray = (JArray)jsonToken;
                }
                else if (jsonToken.Type == JTokenType.Object)
                {
                    JObject matrixObj = (JObject)jsonToken;
                    if (matrixObj["elements"] != null && matrixObj["elements"].Type == JTokenType.Array)
                    {
                        elementsArray = (JArray)matrixObj["elements"];
                    }
                }

                // Exactly 16 values are required, read row by row. Element [row, col] comes from
                // index row*4+col, so row 2, col 1 reads index 9.
                if (elementsArray != null && elementsArray.Count == 16)
                {
                    // Parse 4x4 matrix from flat array (row-major order)
                    for (int row = 0; row < 4; row++)
                    {
                        for (int col = 0; col < 4; col++)
                        {
                            int index = row * 4 + col;
                            matrix[row, col] = elementsArray[index].Value<double>();
                        }
                    }
                    return matrix;
                }
            }
            catch
            {
                // If parsing fails, return null
            }

            return null;
        }

        /// <summary>
        /// Calls the Brep API Toolkit and provides the input output options (Toolkit class is there in Utilities toolkit).
        /// Changes the status based on success or failure. Exceptions from the executable are handled here.
        /// </summary>
        /// <param name="pOptions">Input options</param>
        /// <param name="cOptions">Output options</param>
        /// <param name="inOutPipeString">Pipe string for communication</param>
        /// <returns>True if successful, false otherwise</returns>
        private static bool RunGeometryToolkit(InputOptions pOptions, OutputOptions cOptions, ref string inOutPipeString)
        {
            // Returns true whenever Run completes. Any exception is logged with its stack and
            // rethrown as MeshException carrying only the message.
            Logger toolkitLog = new Logger();
            using (ToolkitLogger logger = new ToolkitLogger(toolkitLog))
            {
                bool ok = false;

                try
                {
                    // Prepare to run the geometry toolkit
                    Toolkit client = new Toolkit
                    {
                        InOptions = pOptions,
                        OutOptions = cOptions,
                        WaitForAttachedDebugger = false,
                    };

                    if (logger.IsLogging)
                    {
                        client.LogFile = logger.LogFile;
                    }
                    toolkitLog.Log(Logger.Level.INFO, string.Format("Running GeometryToolkit:{0}", client.DllVersion), null);

                    // Run
                    inOutPipeString = client.Run(true);

                    if (!String.IsNullOrWhiteSpace(inOutPipeString))
                    {
                        try
                        {
                            // A parse failure is swallowed here. Malformed output then fails at
                            // the caller's own JObject.Parse, where it is wrapped as
                            // ToolkitException.
                            JObject.Parse(inOutPipeString);
                        }
                        catch (System.Exception)
                        {
                            // Exception processing JSON from toolkit - continue anyway
                        }
                    }

                    // OK if no exception
                    ok = true;
                }
                catch (Exception ex)
                {
                    toolkitLog.Log(Logger.Level.ERROR, String.Format("Failed to write/read data to/from client process: {0} {1}", ex.Message, ex.StackTrace), null);
                    throw new MeshException($"Cannot run Toolkit.{ex.Message}");
                }
                return ok;
            }
        }

        #endregion
    }

    #endregion
}
