using System.Runtime.CompilerServices;
using Detour.Stubs.LicenseServer;

namespace Detour.Tests.TestSupport;

/// <summary>
/// The licence and update server stand-in (stubs/LicenseServer) for the whole test run. ServerConstants
/// reads DETOUR_SERVER_URL once, so the server is started, and the variable set, when this test
/// assembly loads, before any test can touch ServerConstants.
/// </summary>
public static class TestLicenseServer
{
    public static LicenseServerStub Server { get; private set; } = null!;

    [ModuleInitializer]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2255", Justification = "The server must run before ServerConstants is first read.")]
    internal static void Start()
    {
        var dataFolder = Directory.CreateTempSubdirectory("detour-server-").FullName;
        var certificate = LoopbackCertificate.Create();
        // Only code outside this module may run on the pool thread: it would wait for this initializer.
        Server = Task.Run(() => LicenseServerStub.StartAsync(certificate, dataFolder)).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("DETOUR_SERVER_URL", Server.BaseUrl);
    }
}
