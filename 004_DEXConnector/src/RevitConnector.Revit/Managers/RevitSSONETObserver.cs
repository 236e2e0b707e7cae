using Autodesk.Revit;

namespace RevitConnector.RevitAPI.Managers;

/// <summary>
///     Watches the host's single sign-on: when the user signs in while the connector UI runs, it calls back.
/// </summary>
internal class RevitSSONETObserver : IAdWebServicesObserver
{
    private readonly Action _onAuthTokenReceived;

    public RevitSSONETObserver(Action onAuthTokenReceived)
    {
        _onAuthTokenReceived = onAuthTokenReceived;
    }

    /// <summary>
    ///     Gets or sets whether the connector UI has been launched; until then sign-ins are not passed on.
    /// </summary>
    public bool IsApplicationManagerRunning { get; set; }

    public void OnAuthTokenReceived()
    {
        if (IsApplicationManagerRunning)
        {
            _onAuthTokenReceived?.Invoke();
        }
    }
}
