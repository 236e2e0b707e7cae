namespace RevitConnector.Helpers
{
    using Autodesk.Revit.DB;
    using RevitConnector.RevitAPI.Interfaces;

    /// <summary>
    /// Proxy class for <see cref="XYZ"/>
    /// </summary>
    public class XYZProxy : IXYZProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XYZProxy"/> class.
        /// </summary>
        public XYZProxy()
        {
            // The chained assignment sets all three coordinates to 0.
            Y = Z = 0;
            X = Y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XYZProxy"/> class.
        /// </summary>
        /// <param name="xyz">xyz value of <see cref="XYZ"/></param>
        public XYZProxy(XYZ xyz)
        {
            X = xyz.X;
            Y = xyz.Y;
            Z = xyz.Z;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XYZProxy"/> class.
        /// </summary>
        /// <param name="x">x coordinate.</param>
        /// <param name="y">y coordinate.</param>
        /// <param name="z">z coordinate.</param>
        public XYZProxy(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Gets or sets x coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets y coordinate.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets z coordinate.
        /// </summary>
        public double Z { get; set; }

        /// <inheritdoc/>
        public XYZ ToXYZ()
        {
            return new XYZ(X, Y, Z);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The current culture is used, so the decimal separator varies and the text suits
            // display, not parsing.
            return $"({X},{Y},{Z})";
        }

        /// <inheritdoc/>
        public T ToNativeXYZ<T>()
        {
            // T must be XYZ or a type XYZ converts to by reference, such as object; otherwise the
            // cast throws InvalidCastException. Each call builds a new XYZ.
            return (T)(object)new XYZ(X, Y, Z);
        }
    }
}
