using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// Utility to add seams for periodic faces such as tori and spheres.
    /// </summary>
    public static class SeamBuilder
    {
        /// <summary>
        /// Add required seams for faces that have no loops but are periodic.
        /// </summary>
        public static void AddSeamsForPeriodicFaces(Body body)
        {
            // A null body is ignored rather than reported, so callers may pass one without
            // checking.
            if (body == null)
                return;
            foreach (var lump in body.Lumps)
            {
                foreach (var shell in lump.Shells)
                {
                    foreach (var face in shell.Faces)
                    {
                        // Only faces with no loops get a seam. A face that already went through
                        // here now has a loop, so a second pass adds nothing to it.
                        if (face.Loops.Count > 0)
                            continue;
                        if (face.Geometry is Torus torus)
                        {
                            TryAddTorusSeam(body, face, torus);
                        }
                        else if (face.Geometry is Sphere sphere)
                        {
                            TryAddSphereSeam(body, face, sphere);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add seam circles to a torus face based on its geometry.
        /// </summary>
        private static void TryAddTorusSeam(Body body, Face face, Torus t)
        {
            // The radii are used as magnitudes. The sign of MajorRadius is still read below to
            // choose the case.
            double majorR = System.Math.Abs(t.MajorRadius);
            double minorR = System.Math.Abs(t.MinorRadius);
            // Written as !(x > 0) so that a NaN minor radius is rejected as well as zero.
            if (!(minorR > 0))
                return; // Degenerate storage

            var C = t.Center;
            var A = t.Axis.Unit;   // V
            var X = t.CoordAxis.Unit; // U
            var Y = (A * X).Unit;

            bool isFarSelf = t.MajorRadius < 0; // negative major radius
            bool shrunk = !isFarSelf && majorR < minorR; // major radius smaller than minor radius
            // Radii within 1e-10 of each other count as equal.
            bool ring = !isFarSelf && System.Math.Abs(majorR - minorR) < 1e-10;

            // The order of the branches matters. The negative-major test comes first. Ring is
            // tested before shrunk, so a major radius just under the minor one within tolerance
            // takes the ring path.
            if (isFarSelf)
            {
                // Single seam at v = ±acos(|rMajor|/rMinor)
                var za = System.Math.Acos(majorR / minorR);
                t.URange = new ParamRange(ParamRange.RangeType.Finite, -System.Math.PI, System.Math.PI);
                t.VRange = new ParamRange(ParamRange.RangeType.Finite, -za, za);
                // For example, MajorRadius -1 and minor 2 give za = acos(0.5) = pi/3, so the
                // vertices sit about 1.732 along the axis on each side of C.
                var vpos = minorR * System.Math.Sin(za);

                var v1 = body.AddVertex(C + A * vpos);
                var v2 = body.AddVertex(C - A * vpos);

                // The signed MajorRadius is used here, so a negative value puts the circle centre
                // on the -X side of C.
                var loopCircleCenter = C + X * t.MajorRadius;
                var circle = new Circle(loopCircleCenter, Y, A * minorR)
                {
                    Range = new ParamRange(ParamRange.RangeType.Finite,
                        (System.Math.PI / 2) - za,
                        (System.Math.PI / 2) + za)
                };

                // The one edge is added in both directions, so the loop runs down one side of the
                // seam and back up the other.
                var edge = body.AddEdge(circle, v1, v2, false);
                var loop = face.AddLoop();
                loop.AddCoEdge(edge, false);
                loop.AddCoEdge(edge, true);
            }
            else if (ring)
            {
                // Single circular seam
                var ringCenter = C + X * majorR;
                var circle = new Circle(ringCenter, Y, -X * minorR);
                // When the radii are equal the tube touches the axis only at C. The seam therefore
                // starts and ends at that one vertex.
                var v = body.AddVertex(C);
                var edge = body.AddEdge(circle, v, v, false);
                var loop = face.AddLoop();
                loop.AddCoEdge(edge, false);
                loop.AddCoEdge(edge, true);
            }
            else if (shrunk)
            {
                // Single seam at v = ±acos(-majorR/minorR)
                var zb = System.Math.Acos((-majorR) / minorR);
                // For example, major 1 and minor 2 give zb = acos(-0.5) = 2pi/3 and vpos of about
                // 1.732.
                var vpos = minorR * System.Math.Sin(zb);
                t.URange = new ParamRange(ParamRange.RangeType.Finite,
                    0.0, 2 * System.Math.PI);
                t.VRange = new ParamRange(ParamRange.RangeType.Finite, -zb, zb);

                var v1 = body.AddVertex(C + A * vpos);
                var v2 = body.AddVertex(C - A * vpos);

                var circleCenter = C + X * majorR;
                var circle = new Circle(circleCenter, Y, A * minorR)
                {
                    Range = new ParamRange(ParamRange.RangeType.Finite,
                        (System.Math.PI / 2) - zb,
                        (System.Math.PI / 2) + zb)
                };

                var edge = body.AddEdge(circle, v1, v2, false);
                var loop = face.AddLoop();
                loop.AddCoEdge(edge, false);
                loop.AddCoEdge(edge, true);
            }
            else
            {
                // Two circular seams (one around the tube, one around the axis)
                var outerCenter = C + X * majorR;
                var outerCircle = new Circle(outerCenter, Y, -X * minorR);
                // This point is C + X*(majorR - minorR). The inner circle below starts at the same
                // point, so both seams share this vertex.
                var outerVertex = body.AddVertex(outerCenter - X * minorR);
                var outerEdge = body.AddEdge(outerCircle, outerVertex, outerVertex, false);

                var innerCenter = C;
                var innerCircle = new Circle(innerCenter, A, X * (majorR - minorR));
                var innerVertex = outerVertex;
                var innerEdge = body.AddEdge(innerCircle, innerVertex, innerVertex, false);

                // The order is outer, inner, outer reversed, inner reversed. This is the loop
                // formed by cutting the torus along both seams.
                var loop = face.AddLoop();
                loop.AddCoEdge(outerEdge, false);
                loop.AddCoEdge(innerEdge, false);
                loop.AddCoEdge(outerEdge, true);
                loop.AddCoEdge(innerEdge, true);
            }
        }

        /// <summary>
        /// Add poles and longitude seam for a sphere face based on its geometry.
        /// </summary>
        private static void TryAddSphereSeam(Body body, Face face, Sphere s)
        {
            // Radius is a vector. Its length gives the size, and its direction is where the seam
            // lies.
            double R = s.Radius.Magnitude;
            // A zero or NaN length is rejected.
            if (!(R > 0)) return;
            // Add poles and a longitude seam
            var C = s.Center;
            var A = s.Axis.Unit;   // V pole axis
            var X = s.Radius.Unit; // U direction
            var Y = (A * X).Unit;      // binormal

            var southPole = body.AddVertex(C - A * R);
            var northPole = body.AddVertex(C + A * R);
            // Half meridian through C + Radius, from the south pole (t = -pi/2) to the north pole (t = pi/2)
            var seamCircle = new Circle(C, -Y, s.Radius)
            {
                Range = new ParamRange(ParamRange.RangeType.Finite, -System.Math.PI / 2, System.Math.PI / 2)
            };
            // The seam runs from the south pole to the north pole, matching the circle range -pi/2
            // to pi/2.
            var seam = body.AddEdge(seamCircle, southPole, northPole, false);

            var loop = face.AddLoop();
            // The edge is used once in each direction to close the loop along the seam.
            loop.AddCoEdge(seam, false);
            loop.AddCoEdge(seam, true);
        }
    }
}
