using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.SDK;
using System.Linq;
using Autodesk.GeometryUtilities.Internal;


namespace Autodesk.GeometryUtilities.Internal
{
    internal class ExchangeContext : BaseContext, IExchangeContext
    {
        public ExchangeContext(string collectionId, string exchangeIdentifier, string accessToken) : base(collectionId, exchangeIdentifier, accessToken) { }

        /// <summary>
        /// Controls whether to retrieve parameters from source files and inject into output scene graph.
        /// </summary>
        public bool WantParameters { get; set; }
        /// <summary>
        /// Controls whether to add the asset ID as a prefix for Node-Names in outputs (SVF/GLTF)
        /// </summary>
        public bool WantAssetIdAsLabel { get; set; }

        #region Data Exchange API Functionality

        /// <summary>
        /// Populates a ProducerOptions class to be used to download an exchange
        /// </summary>
        public override Autodesk.DesignTranslator.DXProducerOptions ProducerOptions
        {
            get
            {
                Autodesk.DesignTranslator.DXProducerOptions options = base.ProducerOptions;
                // Both flags are copied onto the base options on every read. Setting them any time
                // before a download therefore takes effect for that download.
                options.WantParameters = this.WantParameters;
                options.WantAssetIdAsLabel = this.WantAssetIdAsLabel;
                return options;
            }
        }

        #endregion

    }
}
