using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.DX
{
    public interface IExchangeContext : IContext
    {
        public bool WantParameters { get; set; }
        public bool WantAssetIdAsLabel { get; set; }
    }
}
