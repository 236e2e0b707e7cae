using System.Diagnostics;
using System.Runtime.InteropServices;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Revit.Async;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Managers;
using RevitConnector.RevitAPI.Models;
using ILogger = Autodesk.DataExchange.Core.Interface.ILogger;

namespace RevitConnector.RevitAPI;

using View = Autodesk.Revit.DB.View;

/// <summary>
///     The Revit API class.
/// </summary>
internal class RevitAPI : IRevitAPI
{
    /// <summary>
    ///     Revit Single sign-on network observer detects whether user has logged into ADS platform.
    /// </summary>
    private RevitSSONETObserver _webServiceObserver;

    /// <summary>
    ///     The Revit application.
    /// </summary>
    private readonly UIApplication _revitApplication;

    /// <summary>
    ///     The Revit logger.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    ///     The interface for the interop bridge.
    /// </summary>
    internal IInteropBridge InteropBridge { get; set; }

    /// <summary>
    ///     The Revit factory.
    /// </summary>
    private readonly IRevitFactory _factory;

    /// <summary>
    ///     Initializes a new instance of the <see cref="RevitAPI" /> class.
    /// </summary>
    /// <param name="revitApplication">The Revit application.</param>
    /// <param name="interopBridge">An interface for sending messages to the UI Web.</param>
    /// <param name="exchangeUpdateMonitor">The IExchangeUpdateMonitor.</param>
    /// <param name="logger">The Revit logger.</param>
    public RevitAPI(UIApplication revitApplication, IInteropBridge interopBridge, IExchangeUpdateMonitor exchangeUpdateMonitor, ILogger logger)
    {
        _revitApplication = revitApplication;
        _logger = logger;
        _factory = new RevitFactory();
        InteropBridge = interopBridge;
        ExchangeUpdateMonitor = exchangeUpdateMonitor;
    }

    /// <summary>
    ///     Gets or sets the exchange update monitor.
    /// </summary>
    public IExchangeUpdateMonitor ExchangeUpdateMonitor { get; set; }

    /// <summary>
    ///     Gets the Revit application.
    /// </summary>
    public IRevitApplication Application => new RevitApplication(_revitApplication);

    /// <summary>
    ///     Gets the active Revit document.
    /// </summary>
    public IRevitDocument ActiveDocument => new RevitDocument(_revitApplication.ActiveUIDocument.Document);

    /// <summary>
    ///     Gets the Revit factory.
    /// </summary>
    public IRevitFactory Factory => _factory;

    /// <summary>
    ///     update the Revit local storage
    /// </summary>
    public Task UpdateLocalStorage(bool isAutoSaveDocument = true)
    {
        // The document is read before the try. A missing active UI document therefore fails here
        // without being logged by this method.
        Autodesk.Revit.DB.Document document = _revitApplication.ActiveUIDocument.Document;
        try
        {
            _logger?.Debug("Received Storage Event", nameof(UpdateLocalStorage));
            ExchangeManager.SaveInDocStorage(document, isAutoSaveDocument);
            _logger?.Debug("Completed Storage Event", nameof(UpdateLocalStorage));
        }
        catch (Exception ex)
        {
            _logger?.Error(ex);
            // The error is logged and then rethrown, so callers still see the failure. The work
            // runs synchronously, and a completed task is returned only on success.
            throw;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    ///     Get Autodesk Id of logged in user
    /// </summary>
    public string GetUserId()
    {
        return AdWebServicesBase.GetInstance().GetUserId();
    }

    /// <summary>
    ///     Removes the exchange element map.
    /// </summary>
    public Task RemoveExchangeElementMap(params string[] exchangeIds)
    {
        // RevitTask.RunAsync defers the work to Revit's API context, so the active document is
        // read when the work runs, not when it is called. ToArray copies the ids, so later edits
        // to the caller's array don't reach the queued work.
        return RevitTask.RunAsync(() => ExchangeElementMap.RemoveExchangeElementMap(_revitApplication.ActiveUIDocument.Document, exchangeIds.ToArray()));
    }

    /// <summary>
    /// Any failure from the web service counts as not logged in.
    /// </summary>
    public bool IsLoggedIn()
    {
        try
        {
            return AdWebServicesBase.GetInstance().IsLoggedIn();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Any failure counts as expired. Together with IsLoggedIn, errors lean toward treating the
    /// session as unusable.
    /// </summary>
    public bool IsLoginExpired()
    {
        try
        {
            return AdWebServicesBase.GetInstance().IsLoginExpired();
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// An empty list clears the selection. Failures, such as no active document, are logged and
    /// swallowed.
    /// </summary>
    public void ClearDocumentSelection()
    {
        try
        {
            _revitApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
        }
        catch (Exception e)
        {
            _logger?.Error(e);
        }
    }

    /// <summary>
    /// Being in edit mode counts as busy. If the check throws, the error is logged to
    /// PluginEntry.Logger and the result is "not busy".
    /// </summary>
    public bool IsRevitBusy()
    {
        try
        {
            return _revitApplication.ActiveUIDocument.Document.IsInEditMode();
        }
        catch (Exception e)
        {
            PluginEntry.Logger?.Error(e);
        }

        return false;
    }

    /// <summary>
    ///     Sets the foreground window.
    /// </summary>
    public bool SetForegroundWindow(nint windowHandle)
    {
        // The && short-circuits, so user32 is only called on Windows; elsewhere this returns
        // false.
        return OperatingSystem.IsWindows() && Win32.SetForegroundWindow(windowHandle);
    }

    /// <summary>
    ///     Sends a keyboard event.
    /// </summary>
    public void SendKeyboardEvent(byte virtualKey, byte scanCode, uint flags, uint extraInfo)
    {
        // On other platforms the call does nothing.
        if (OperatingSystem.IsWindows())
            Win32.keybd_event(virtualKey, scanCode, flags, extraInfo);
    }

    /// <summary>
    ///     Gets the non-selected categories id.
    /// </summary>
    public List<IRevitElementId> GetNonSelectedCategoriesId(IRevitDocument idocument, IRevitView iselectedView, IEnumerable<IRevitElementId> iselectedCategories, bool includeLinkedCategories)
    {
        // Except uses the ids' Equals and GetHashCode, so selected ids are removed only if the
        // wrapper compares by value. The result also drops duplicate ids.
        return iselectedView.GetCategoriesInView(includeLinkedCategories).Select(cat => cat.Id).Except(iselectedCategories).ToList();
    }

    /// <summary>
    ///     Gets all the categories in a view3d.
    /// </summary>
    /// <param name="document">An interface for a Revit document.</param>
    /// <param name="view3dId">The ID of the view3d.</param>
    /// <param name="includeLinkedCategories">Specify whether to include Categories in Linked Files.</param>
    /// <returns>An IRevitCategory enumerable.</returns>
    public IEnumerable<IRevitCategory> GetCategoriesInView(IRevitDocument document, string view3dId, bool includeLinkedCategories)
    {
        IRevitView revitView = GetViewFromId(document, view3dId);
        // An empty, unknown or unreadable view id yields an empty sequence, not null.
        return revitView == null ? Enumerable.Empty<IRevitCategory>() : revitView.GetCategoriesInView(includeLinkedCategories);
    }

    /// <summary>
    ///     Gets the View3D object associated with the given view3dId.
    /// </summary>
    /// <param name="idocument">An interface for a Revit document.</param>
    /// <param name="view3dId">The ID of the view3d.</param>
    /// <returns>An IRevitView3D.</returns>
    public IRevitView3D GetView3DFromId(IRevitDocument idocument, string view3dId)
    {
        Autodesk.Revit.DB.Document document = idocument.GetNativeElement<Autodesk.Revit.DB.Document>();
        if (document == null || string.IsNullOrEmpty(view3dId))
        {
            return null;
        }

        try
        {
            // Views are matched by comparing their id's string form with view3dId, so the id must
            // be in the format ElementId.ToString produces. The first match wins.
            View3D view3d = new FilteredElementCollector(document).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(view => view.Id.ToString() == view3dId);
            return view3d == null ? null : new RevitView3D(view3d);
        }
        catch (Exception e)
        {
            // Errors are logged and treated the same as a view that wasn't found.
            PluginEntry.Logger?.Error(e);
        }

        return null;
    }

    /// <summary>
    ///     Gets the View object associated with the given view3dId.
    /// </summary>
    /// <param name="idocument">An interface for a Revit document.</param>
    /// <param name="view3dId">The ID of the view3d.</param>
    /// <returns>An IRevitView3D.</returns>
    public IRevitView GetViewFromId(IRevitDocument idocument, string view3dId)
    {
        Autodesk.Revit.DB.Document document = idocument.GetNativeElement<Autodesk.Revit.DB.Document>();
        if (document == null || string.IsNullOrEmpty(view3dId))
        {
            return null;
        }

        try
        {
            // OfClass(View) also covers 3D and every other view type. If WrapElement returns
            // something that isn't an IRevitView, the cast throws, and the catch below turns that
            // into null.
            var view = new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>().FirstOrDefault(view => view.Id.ToString() == view3dId);
            return view == null ? null : (IRevitView)RevitDocument.WrapElement(view);
        }
        catch (Exception e)
        {
            PluginEntry.Logger?.Error(e);
        }

        return null;
    }

    /// <summary>
    ///     Indicates whether the Revit API supports setting ElementIds in batches.
    /// </summary>
    /// <returns>True if the version is supported; otherwise, false.</returns>
    public bool CanSetOneElementPerTopLevelChild(Version revitVersion)
    {
        // This is true only below 24.2. For example, 24.1 gives true, while 24.2, 24.2.1 and 25.0
        // give false.
        var minRevitVersionForCanSetOneElementPerTopLevelChild = new Version("24.2");
        return revitVersion < minRevitVersionForCanSetOneElementPerTopLevelChild;
    }

    /// <summary>
    ///     Displays a task dialog with the specified title and message.
    /// </summary>
    /// <param name="title">The title of the task dialog.</param>
    /// <param name="message">The message to be displayed in the task dialog.</param>
    public void TaskDialogShow(string title, string message)
    {
        TaskDialog.Show(title, message);
    }

    public IRevitDocument CreateNewFamilyDocument(string templatePath)
    {
        return new RevitDocument(_revitApplication.Application.NewFamilyDocument(templatePath));
    }

    public IRevitDocument OpenDocumentFile(string filePath)
    {
        return new RevitDocument(_revitApplication.Application.OpenDocumentFile(filePath));
    }

    public void InitateRevitSSONETObserver()
    {
        // When a token arrives, the connector window is restored from minimised. With no bridge
        // set, nothing happens.
        _webServiceObserver = new RevitSSONETObserver(onAuthTokenReceived: () =>
        {
            InteropBridge?.SetWindowState(WindowState.FromMinimised);
        });

        // Each call builds a new observer and overwrites the field.
        // SetRevitSSONETObserverApplicationManagerRunning then reaches only the latest one.
        AdWebServicesBase.GetInstance().AddObserver(_webServiceObserver);
    }

    public void SetRevitSSONETObserverApplicationManagerRunning()
    {
        if (_webServiceObserver != null)
        {
            // This does nothing until InitateRevitSSONETObserver has run.
            _webServiceObserver.IsApplicationManagerRunning = true;
        }
    }

    /// <summary>
    ///     Sends an escape key event.
    /// </summary>
    internal static void SendEscapeKey()
    {
        if (!OperatingSystem.IsWindows())
            return;
        // 0x1B is the Windows virtual-key code for Escape. Flag 0 sends key down and 0x2 sends key
        // up; down must come first to form a full press.
        Win32.keybd_event(0x1B, 0, 0, 0); // Escape key down
        Win32.keybd_event(0x1B, 0, 0x2, 0); // Escape key up
    }

    /// <summary>
    /// These are P/Invoke entry points into user32.dll, which exists only on Windows. Callers check
    /// OperatingSystem.IsWindows first.
    /// </summary>
    private static class Win32
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(nint hWnd);

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
    }
}
