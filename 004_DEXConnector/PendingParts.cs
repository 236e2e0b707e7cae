// Names that the Revit wrapper layer and its helpers call and that other parts bring in later: the Data Exchange SDK
// stand-in (ILogger, ExchangeItem, NotificationType, ProjectType), the UI bridge 011 (IInteropBridge,
// IMainThreadInvoker, WindowState) and the rest of 004 (PluginEntry, ConnectorRevitModel, ShowUiOptions,
// RevitDataProvider). Each holds only what the files built now use. The connector issue deletes this file when it
// references those parts and compiles the whole of 004.
using RevitConnector.RevitAPI.Interfaces;

namespace Autodesk.DataExchange.Core.Interface
{
    public interface ILogger
    {
        void Debug(string message, string source);
        void Information(string message, string source);
        void Warning(string message, string source);
        void Error(string message, string source);
        void Error(Exception exception);
    }
}

namespace Autodesk.DataExchange.Core
{
    public class ExchangeItem
    {
        public string ExchangeID { get; set; }
        public string Name { get; set; }
        public bool IsExchangeFromRead { get; set; }
    }
}

namespace Autodesk.DataExchange.Core.Enums
{
    public enum NotificationType
    {
        Error,
        Warning,
        Info,
        Transient,
    }

    public enum ProjectType
    {
        None,
    }
}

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

namespace RevitConnector.UI
{
    internal class ShowUiOptions
    {
    }
}
