/*
 * Describes how one exchange is converted: the output file name comes from the exchange id plus a
 * suffix picked by target format, and Validate checks the spec before the exchange checks its own
 * fields.
 */
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Conversion specification for an exchange (STEP, SVF, IFC or OBJ output).
    /// </summary>
    public class ExchangeConversionSpec : ConversionSpec
    {
        #region Public ConversionAPI
        /// <summary>
        /// The exchange data spec.
        /// </summary>
        public Exchange Exchange { get; set; }

        /// <summary>
        /// The output file name.
        /// </summary>
        public override string OutputFile {
            get
            {
                // SVF output sits in a nested folder, so ExchangeId "abc" gives "abc/1/abc.svf";
                // Exchange must be set before this property is read.
                if(TargetFormat == DataFormat.SVF)
                {
                    return Exchange.ExchangeId + "/1/" + Exchange.ExchangeId + ".svf";
                }

                if(TargetFormat == DataFormat.IFC)
                {
                    return Exchange.ExchangeId + ".ifc";
                }

                if (TargetFormat == DataFormat.OBJ)
                {
                    return Exchange.ExchangeId + ".obj";
                }

                // Any other format ends in ".stp"; once Validate passes, only STEP reaches this
                // line.
                return Exchange.ExchangeId + ".stp";
            }
        }

        internal override void Validate(FullContext context)
        {
            if (Exchange == null)
            {
                throw new ExchangeDataException("Exchange conversion spec contains no exchange data.");
            }
            else if (TargetFormat != DataFormat.STEP &&
                TargetFormat != DataFormat.SVF &&
                TargetFormat != DataFormat.IFC &&
                TargetFormat != DataFormat.OBJ
            )
            {
                throw new UnsupportedConversionException("Exchange conversion only allows targets of STEP, SVF, IFC, or OBJ.");
            }

            // Reached only after the null and format checks pass; the exchange then needs a
            // collection id, an exchange id and an access token.
            Exchange.Validate();
        }
        #endregion
    }

}
