/*
 * Starts the StandIn web application inside the test process for an xUnit fixture's lifetime. It
 * listens on a loopback port picked by the operating system, with a fixed access code and a fresh
 * temp data folder. InitializeAsync must finish before BaseUri or GetService are used.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using ServerStandIn;

namespace UsbDriveTransferAgent.Tests.Helpers;

/// <summary>
/// Runs the server stand-in in-process on a free loopback port.
/// </summary>
public sealed class StandInFixture : IAsyncLifetime
{
    public const string AccessCode = "CODE-123";

    private WebApplication _app;

    public Uri BaseUri { get; private set; }

    /// <summary>
    /// Created when the fixture is constructed, before the app starts, so its path can be passed on
    /// the command line.
    /// </summary>
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("standin-data").FullName;

    public async Task InitializeAsync()
    {
        // Port 0 makes the server bind any free port. The real address is read back after start.
        _app = StandIn.Create(new[] { "--urls", "http://127.0.0.1:0", "--AccessCode", AccessCode, "--DataFolder", DataFolder });
        await _app.StartAsync();
        var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        // The trailing slash makes relative request paths resolve under the server's root.
        BaseUri = new Uri(address + "/");
    }

    public T GetService<T>() where T : notnull => _app.Services.GetRequiredService<T>();

    public async Task DisposeAsync() => await _app.DisposeAsync();
}
