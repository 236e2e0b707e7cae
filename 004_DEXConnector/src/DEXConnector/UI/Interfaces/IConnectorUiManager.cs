/*
 * Defines four kinds of element filter and the contract for a connector window manager. The
 * manager is set up from options and torn down, shows, restores and hides its window, and posts
 * timed notifications. Its handler methods take event-style sender and argument pairs for document
 * and view activity, and it exposes its window handle, interop bridge and model.
 */
using System;
using Autodesk.DataExchange.UI.Core.Interfaces;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.UI;
using Autodesk.DataExchange.Core.Enums;


namespace RevitConnector.UI
{
    enum FilterType
    {
        None,
        Category,
        Selection,
        RevitVisibilityFilter,
    }

    internal interface IConnectorUiManager
    {
        void Initialize(UiManagerOptions options);

        void Destroy();

        void ShowConnectorUi(ShowUiOptions options);

        void RestoreConnectorUi();

        void HideConnectorUi();

        /// <summary>
        /// Callers that omit the timeout get 5000 milliseconds, which is five seconds.
        /// </summary>
        void SendNotification(string message, NotificationType notificationType, int timeoutMs = 5000);

        void UpdateDocumentTitle(IRevitDocument document, bool forceRefresh);

        void HandleDocumentChanged(IRevitDocument document);

        void HandleDocumentClosing(object sender, IDocumentClosingEventArgs e);

        void HandleDocumentCreated(object sender, IDocumentCreatedEventArgs e);

        void HandleDocumentOpened(object sender, IDocumentOpenedEventArgs e);

        void HandleDocumentSaving(object sender, IDocumentSavingEventArgs e);

        void HandleDocumentSavingAs(object sender, IDocumentSavingAsEventArgs e);

        void HandleDocumentReloadedLatest(object sender, IDocumentReloadedLatestEventArgs e);

        void HandleViewActivated(object sender, IViewActivatedEventArgs e);

        nint GetUiWindowHandle();

        AdvancedCreateOptions GetAdvancedCreateOptions();

        IInteropBridge InteropBridge { get; }

        ConnectorRevitModel ConnectorRevitModel { get; }
    }

}
