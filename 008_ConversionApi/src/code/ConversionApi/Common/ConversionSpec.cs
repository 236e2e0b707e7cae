using Autodesk.GeometryUtilities.ConversionAPI.Internal;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Client conversion specification object.
    /// </summary>
    public abstract class ConversionSpec
    {
        /// <summary>
        /// Validates this conversion spec.
        /// </summary>
        /// <param name="context">The fill context for this conversion.</param>
        internal abstract void Validate(FullContext context);

        /// <summary>
        /// The target output format.
        /// </summary>
        public DataFormat TargetFormat { get; set; }

        /// <summary>
        /// The expected name of the output file produced for this conversion spec.
        /// </summary>
        public abstract string OutputFile { get; }

        /// <summary>
        /// Only derived specs can be created. ConvertSources converts ExchangeConversionSpec and
        /// AssetConversionSpec; any other subtype is validated but gets no output.
        /// </summary>
        protected ConversionSpec() { }
    }
}
