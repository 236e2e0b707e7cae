using Autodesk.DataExchange.Core.Interface;
using RevitConnector.Helpers;
using static RevitConnector.Helpers.Utilities;
using RevitConnector.RevitAPI.Interfaces;
using System;
using System.Collections.Generic;

namespace BaseRevitConnector
{
    /// <summary>
    /// Captures where an exchange's elements sit before an update and moves them back afterwards.
    /// Positions are bounding-box minimum points keyed by element UniqueId. Rotation comes from the
    /// first geometry instance transform.
    /// </summary>
    class RetainGroupPosition
    {
        /// <summary>
        /// FindExchangeExistingOrigin reads the document and ids given here.
        /// RetainExchangeToPreviousLocation takes its own document and ids as arguments.
        /// </summary>
        public RetainGroupPosition(IRevitDocument idocument, List<IRevitElementId> ielementIds, ILogger logger)
        {
            _document = idocument;
            _elementIds = ielementIds;
            _logger = logger;
        }

        /// <summary>
        /// Find the current exchange's origin BEFORE changes are applied.
        /// Caches BBox origin, rotation decomposition, and transform origin.
        /// </summary>
        public void FindExchangeExistingOrigin()
        {
            // All cached state is reset first. If no element matches, ExchangeOrigin stays null
            // and RetainExchangeToPreviousLocation then does nothing.
            ExchangeOrigin = null;
            ExchangePureTranslation = null;
            ExchangeRotationAngle = 0.0;
            ExchangeRotationAxis = null;
            ExchangeTransformOrigin = null;
            try
            {
                foreach (var element in _elementIds)
                {
                    IRevitElement revitElement = _document.GetElement(element);

                    // Groups are skipped, so only non-group elements can supply the origin and the
                    // transform.
                    if (revitElement is null || revitElement.IsGroup)
                    {
                        continue;
                    }

                    var elementBBoxMin = revitElement.GetBoundingBoxMin();
                    if (elementBBoxMin != null)
                    {
                        var uniqueId = revitElement.UniqueId;
                        // Only an element whose UniqueId was stored earlier can give a delta.
                        // Elements without a stored entry are passed over.
                        if (ExchangePlacementDetails.ElementOrigins.ContainsKey(uniqueId))
                        {
                            var storedOrigin = ExchangePlacementDetails.ElementOrigins[uniqueId];
                            // Offset between the current and the stored bounding-box minimum. For
                            // example, current (12, 5, 0) minus stored (10, 5, 0) gives (2, 0, 0).
                            ExchangeOrigin = new XYZProxy(
                                elementBBoxMin.X - storedOrigin.X,
                                elementBBoxMin.Y - storedOrigin.Y,
                                elementBBoxMin.Z - storedOrigin.Z
                            );

                            // Extract rotation and transform origin from the element's geometry instance
                            ExtractRotationFromGeometry(revitElement);

                            // Compute pure translation: how much the pipeline moved the content
                            var storedRefOrigin = ExchangePlacementDetails.ReferenceTransformOrigin;
                            // Both the stored reference and the current transform origin are
                            // needed. If either is missing, the pure translation stays null and
                            // the later move uses ExchangeOrigin alone.
                            if (storedRefOrigin != null && ExchangeTransformOrigin != null)
                            {
                                ExchangePureTranslation = new XYZProxy(
                                    ExchangeTransformOrigin.X - storedRefOrigin.X,
                                    ExchangeTransformOrigin.Y - storedRefOrigin.Y,
                                    ExchangeTransformOrigin.Z - storedRefOrigin.Z
                                );
                                _logger?.Debug(
                                    $"[FindOrigin] StoredTransformOrigin={FormatXYZ(storedRefOrigin)}, " +
                                    $"CurrentTransformOrigin={FormatXYZ(ExchangeTransformOrigin)}, " +
                                    $"PureTranslation={FormatXYZ(ExchangePureTranslation)}, " +
                                    $"BBoxDelta(ExchangeOrigin)={FormatXYZ(ExchangeOrigin)}",
                                    nameof(FindExchangeExistingOrigin));
                            }

                            // The first matching element decides the whole exchange, and later
                            // elements are not examined.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.Error("Error finding exchange origin: " + e.Message, nameof(FindExchangeExistingOrigin));
                // On failure ExchangeOrigin is cleared, so no move is attempted later.
                ExchangeOrigin = null;
            }
        }

        /// <summary>
        /// Extracts rotation angle and axis from an element's geometry instance transform.
        /// The BasisX/BasisY/BasisZ vectors encode the rotation matrix.
        /// </summary>
        private void ExtractRotationFromGeometry(IRevitElement element)
        {
            try
            {
                var transform = element.GetFirstGeometryInstanceTransform();
                // An element without a geometry instance leaves the transform origin null and the
                // angle at zero from the reset.
                if (!transform.HasValue)
                {
                    return;
                }

                var (origin, basisX, basisY, basisZ) = transform.Value;
                ExchangeTransformOrigin = origin;
                DecomposeRotation(basisX, basisY, basisZ);
                _logger?.Debug(
                    $"[ExtractRotation] ElementId={element.Id}, " +
                    $"Origin={FormatXYZ(ExchangeTransformOrigin)}, " +
                    $"RotationAngle={ExchangeRotationAngle:F6} rad ({ToDegrees(ExchangeRotationAngle):F2} deg), " +
                    $"RotationAxis={FormatXYZ(ExchangeRotationAxis)}",
                    nameof(ExtractRotationFromGeometry));
            }
            catch (Exception e)
            {
                _logger?.Error("Error extracting rotation from geometry: " + e.Message, nameof(ExtractRotationFromGeometry));
            }
        }

        /// <summary>
        /// Decomposes a 3x3 rotation matrix (given as BasisX/Y/Z vectors) into axis-angle form.
        /// Uses the standard trace-based extraction formula.
        /// </summary>
        internal void DecomposeRotation(IXYZProxy basisX, IXYZProxy basisY, IXYZProxy basisZ)
        {
            // Rotation matrix elements (column-major from basis vectors)
            double m00 = basisX.X, m01 = basisY.X, m02 = basisZ.X;
            double m10 = basisX.Y, m11 = basisY.Y, m12 = basisZ.Y;
            double m20 = basisX.Z, m21 = basisY.Z, m22 = basisZ.Z;

            double trace = m00 + m11 + m22;
            // The Acos result is the rotation angle in radians, from 0 to π. A rotation matrix has
            // trace 1 + 2cos(angle). Clamping to [-1, 1] keeps rounding in the basis vectors from
            // making Acos return NaN. For example, 90° about Z gives trace 1, (1 - 1) / 2 = 0, and
            // Acos gives π/2.
            double cosAngle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, (trace - 1.0) / 2.0)));

            // Angles below 1e-10 rad are treated as identity. The axis defaults to +Z, so the axis
            // is never null after decomposition.
            if (Math.Abs(cosAngle) < 1e-10)
            {
                // No rotation (identity)
                ExchangeRotationAngle = 0.0;
                ExchangeRotationAxis = new XYZProxy(0, 0, 1);
                return;
            }

            // 180-degree rotation special case
            if (Math.Abs(cosAngle - Math.PI) < 1e-10)
            {
                // At π the sin-based formula below would divide by zero, so the axis comes from
                // the diagonal instead. For a half turn m_ii = 2a_i² - 1, hence a_i = sqrt((m_ii +
                // 1) / 2). Max(0, …) absorbs small negative rounding. For example, a half turn
                // about Z gives m00 = -1, m11 = -1, m22 = 1, which yields axis (0, 0, 1).
                double ax = Math.Sqrt(Math.Max(0, (m00 + 1.0) / 2.0));
                double ay = Math.Sqrt(Math.Max(0, (m11 + 1.0) / 2.0));
                double az = Math.Sqrt(Math.Max(0, (m22 + 1.0) / 2.0));

                // Determine signs from off-diagonal elements
                if (m10 < 0) ay = -ay;
                if (m20 < 0) az = -az;

                ExchangeRotationAngle = cosAngle;
                ExchangeRotationAxis = Normalize(new XYZProxy(ax, ay, az));
                return;
            }

            // Between 0 and π the sine is non-zero, and the skew-symmetric part gives the axis.
            // For example, 90° about Z has m10 = 1 and m01 = -1, so axisZ = 2 / (2 · 1) = 1.
            double sinAngle = Math.Sin(cosAngle);
            double axisX = (m21 - m12) / (2.0 * sinAngle);
            double axisY = (m02 - m20) / (2.0 * sinAngle);
            double axisZ = (m10 - m01) / (2.0 * sinAngle);

            ExchangeRotationAngle = cosAngle;
            ExchangeRotationAxis = Normalize(new XYZProxy(axisX, axisY, axisZ));
        }

        /// <summary>
        /// Normalizes an XYZ vector to unit length.
        /// </summary>
        private static IXYZProxy Normalize(XYZProxy v)
        {
            double len = Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
            // A near-zero vector is returned unchanged rather than divided by almost nothing.
            if (len < 1e-15) return v;
            return new XYZProxy(v.X / len, v.Y / len, v.Z / len);
        }

        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        internal static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// Formats an IXYZProxy as a readable string.
        /// </summary>
        internal static string FormatXYZ(IXYZProxy xyz)
        {
            // A null value prints as "null", so log lines can include fields that were never set.
            if (xyz == null) return "null";
            return $"({xyz.X:F4},{xyz.Y:F4},{xyz.Z:F4})";
        }

        /// <summary>
        /// Transform geometry back to its original location with full position retention.
        /// When rotation state is available, is the full pipeline:
        ///   1. Rotate the exchange content back to its original orientation
        ///   2. Translate it back to its original position
        /// When the exchange is axis-aligned (no rotation), uses the simpler translation path.
        /// </summary>
        /// <param name="idocument">The <see cref="IRevitDocument"/> representing the Revit document.</param>
        /// <param name="ielementIds">A collection of <see cref="IRevitElementId"/> representing the elements to transform.</param>
        public void RetainExchangeToPreviousLocation(IRevitDocument idocument, List<IRevitElementId> ielementIds)
        {
            try
            {
                // Nothing was captured, either because no element matched or because the search
                // failed, so there is nothing to restore.
                if (ExchangeOrigin is null)
                {
                    _logger?.Information(
                        "Exchange origin is not set. Cannot retain group position.", nameof(RetainExchangeToPreviousLocation));
                    return;
                }

                // The rotation path needs both a non-zero angle and a pure translation. It rotates
                // about the reference pivot first and then translates by the transform-origin
                // difference. With a rotation but no reference origin, only the bounding-box delta
                // is applied.
                if (Math.Abs(ExchangeRotationAngle) > 1e-9 && ExchangePureTranslation != null)
                {
                    // Exchange has rotation — apply rotation first, then translation
                    RetainExchangeRotation(idocument, ielementIds);
                    idocument.TransformElementsAtZero(ielementIds, ExchangePureTranslation);
                }
                else
                {
                    // No rotation — simple translation
                    idocument.TransformElementsAtZero(ielementIds, ExchangeOrigin);
                }
            }
            catch (Exception e)
            {
                _logger?.Error(
                    "Error retaining exchange to previous location: " + e.Message, nameof(RetainExchangeToPreviousLocation));
            }
        }

        /// <summary>
        /// Applies a rotation around the stored rotation axis at the reference TransformOrigin to align
        /// the elements with their original rotation state.
        /// </summary>
        private void RetainExchangeRotation(IRevitDocument idocument, List<IRevitElementId> ielementIds)
        {
            try
            {
                // Same threshold as the caller, so the method also returns early when called on
                // its own.
                if (Math.Abs(ExchangeRotationAngle) < 1e-9)
                {
                    _logger?.Debug(
                        "[RetainRotation] No rotation to apply (angle ≈ 0).", nameof(RetainExchangeRotation));
                    return;
                }

                if (ExchangeRotationAxis is null)
                {
                    _logger?.Debug(
                        "[RetainRotation] Missing rotation axis. Skipping.", nameof(RetainExchangeRotation));
                    return;
                }

                // Use the stored reference TransformOrigin as the pivot — all exchanges share
                // the same reference, so rotating each one at the same reference point ensures
                // they restore consistently without ping-ponging.
                var referenceOrigin = ExchangePlacementDetails.ReferenceTransformOrigin ?? new XYZProxy(0, 0, 0);
                // The pivot falls back to the world origin when no reference was stored. The axis
                // line runs from the pivot one unit along the unit axis.
                var pivot = referenceOrigin;
                var rotAxisStart = pivot;
                var rotAxisEnd = new XYZProxy(pivot.X + ExchangeRotationAxis.X, pivot.Y + ExchangeRotationAxis.Y, pivot.Z + ExchangeRotationAxis.Z);

                _logger?.Debug(
                    $"[RetainRotation] Rotating {ielementIds.Count} element(s) " +
                    $"by {ExchangeRotationAngle:F6} rad ({ToDegrees(ExchangeRotationAngle):F2} deg) " +
                    $"around pivot {FormatXYZ(pivot)}, " +
                    $"axis {FormatXYZ(rotAxisStart)} → {FormatXYZ(rotAxisEnd)}",
                    nameof(RetainExchangeRotation));
                idocument.RotateElements(ielementIds, rotAxisStart, rotAxisEnd, ExchangeRotationAngle);
            }
            catch (Exception e)
            {
                _logger?.Error(
                    "Error retaining exchange rotation: " + e.Message, nameof(RetainExchangeRotation));
            }
        }

        /// <summary>
        /// Get the origin of the elements in the exchange.
        /// </summary>
        /// <param name="idocument">The <see cref="IRevitDocument"/> representing the Revit document.</param>
        /// <param name="ielements">The list of elements to retain the origin position.</param>
        public Dictionary<string, IXYZProxy> GetElementOrigins(IRevitDocument idocument, IList<IRevitElementId> ielements)
        {
            // Elements without a bounding box are left out, and a repeated UniqueId keeps the last
            // value. Groups are included here, unlike in FindExchangeExistingOrigin.
            var exchangeOrigins = new Dictionary<string, IXYZProxy>();
            foreach (var element in ielements)
            {
                var revitElement = idocument.GetElement(element);
                if (revitElement is null)
                {
                    continue;
                }

                var elementBBoxMin = revitElement.GetBoundingBoxMin();
                if (elementBBoxMin != null)
                {
                    exchangeOrigins[revitElement.UniqueId] = elementBBoxMin;
                }
            }
            return exchangeOrigins;
        }

        /// <summary>
        /// Gets the TransformOrigin from the first element's geometry instance.
        /// </summary>
        public IXYZProxy GetReferenceTransformOrigin(IRevitDocument idocument, IList<IRevitElementId> ielements)
        {
            // Returns the origin from the first non-group element that has a geometry instance, or
            // null if no element has one.
            foreach (var element in ielements)
            {
                var revitElement = idocument.GetElement(element);
                if (revitElement is null || revitElement.IsGroup)
                {
                    continue;
                }

                var transform = revitElement.GetFirstGeometryInstanceTransform();
                if (transform.HasValue)
                {
                    return transform.Value.origin;
                }
            }
            return null;
        }

        private readonly IRevitDocument _document;
        private readonly List<IRevitElementId> _elementIds;
        private readonly ILogger _logger;

        // Rotation state extracted from the first element's geometry instance
        public IXYZProxy ExchangeOrigin { get; internal set; }
        /// <summary>
        /// Angle in radians, from 0 to π, as set by DecomposeRotation.
        /// </summary>
        public double ExchangeRotationAngle { get; internal set; }
        public IXYZProxy ExchangeRotationAxis { get; internal set; }
        /// <summary>
        /// The rotation origin point (from geometry instance TransformOrigin).
        /// </summary>
        public IXYZProxy ExchangeTransformOrigin { get; internal set; }
        /// <summary>
        /// Pure translation vector computed as CurrentTransformOrigin - ReferenceTransformOrigin.
        /// When set, should be used with TransformElementsAtZero instead of ExchangeOrigin.
        /// </summary>
        public IXYZProxy ExchangePureTranslation { get; internal set; }
    }
}
