using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Autodesk.DataExchange;
using Autodesk.Revit.DB.Events;
using RevitConnector.RevitAPI.Interfaces;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace RevitConnector;

/// <summary>
/// Lets a running FDX export or import stop: while it is enabled it follows Revit's progress events and cancels the
/// operation in progress once the connector's token, or the SDK client's operation, is cancelled.
/// </summary>
internal class RevitProgressReporter : IProgressReporter
{
    private readonly Client _client;
    private readonly Application _application;
    private CancellationToken? _cancellationToken;
    private string _callerName = string.Empty;

    internal RevitProgressReporter(Client client, Application application)
    {
        _client = client;
        _application = application;
    }

    public void EnabledToggleProgressEvent(CancellationToken? cancellationToken, [CallerMemberName] string callerName = "")
    {
        DisableToggleProgressEvent();
        _cancellationToken = cancellationToken;
        _callerName = callerName;
        _application.ProgressChanged += OnProgressChanged;
    }

    public void DisableToggleProgressEvent()
    {
        _application.ProgressChanged -= OnProgressChanged;
        _cancellationToken = null;
    }

    private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        if (_cancellationToken?.IsCancellationRequested == true || _client.OperationCancellationToken.IsCancellationRequested)
        {
            _client.SDKOptions.Logger?.Information($"Cancelling '{e.Caption}' at {e.Position}/{e.UpperRange}", _callerName);
            e.Cancel();
        }
    }
}
