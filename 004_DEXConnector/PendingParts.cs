// Names that the Revit wrapper layer and its helpers call and that other parts bring in later: the UI bridge 011
// (IInteropBridge, IMainThreadInvoker, WindowState) and the rest of 004 (PluginEntry, ConnectorRevitModel,
// RevitDataProvider). Each holds only what the files built now use. The connector issue deletes this file when it
// references those parts and compiles the whole of 004.
using RevitConnector.RevitAPI.Interfaces;

namespace Autodesk.DataExchange.UI.Core.Enums
{
    public enum WindowState
    {
        Hidden,
        Minimized,
        Normal,
        FromMinimised,
    }
}

namespace Autodesk.DataExchange.UI.Core.Interfaces
{
    public interface IInteropBridge
    {
        void SetWindowState(Autodesk.DataExchange.UI.Core.Enums.WindowState state);
    }

    public interface IMainThreadInvoker
    {
        Task<T> InvokeAsync<T>(Func<Task<T>> func);
    }
}

namespace BaseRevitConnector.Common
{
    internal class RevitDataProvider
    {
    }
}

namespace RevitConnector
{
    public partial class PluginEntry
    {
        public static Autodesk.DataExchange.Core.Interface.ILogger Logger;
        public static PluginEntry _thisApp = null;
        internal static bool _savedByAddin = false;
        internal IExchangeUpdateMonitor ExchangeUpdateMonitor { get; set; }
    }

    internal class ConnectorRevitModel
    {
    }
}
