using System;
using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.SDK
{
    /// <summary>
    /// Holds render style information (color, renderStyleId, usedFor, transparency) along with information about the
    /// elements it is used by
    /// </summary>
    [System.Obsolete("The GeometryUtilities.SDK Client and associated classes are obsolete. Please use the ConversionAPI Client class.")]
    public class ColorInfo
    {
        /// <summary>
        /// Gets or sets identify if the color if alpha or diffuse.
        /// </summary>
        public ColorSourceType ColorType { get; set; }

        /// <summary>
        /// Gets or sets the entity ID.
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// Gets or sets the render style ID.
        /// </summary>
        public string RenderStyleId { get; set; }

        /// <summary>
        /// Gets or sets the red component of color (0..255)
        /// </summary>
        public Int32 Red { get; set; }

        /// <summary>
        /// Gets or sets the green component of color (0..255)
        /// </summary>
        public Int32 Green { get; set; }

        /// <summary>
        /// Gets or sets the blue component of color (0..255)
        /// </summary>
        public Int32 Blue { get; set; }

        /// <summary>
        /// Gets or sets the alpha component of color (0..255);
        /// note that it is registered as an integer type, though it is a floating point value between 0.0..1.0.
        /// To convert, simply multiply alpha with 255.
        /// </summary>
        public Int32 Alpha { get; set; }

        /// <summary>
        /// Gets or sets the transparency of the color (typically 0.0..1.0);
        /// may not be identical to alpha, according to the DX definitions (i.e. Alpha = Transparency * 255.0)
        /// </summary>
        public float Transparency { get; set; }
    }
}
