using Detour.Core.Constants;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Detour.Tests.TestSupport;

/// <summary>
/// A fresh data folder for one test: AppDataPaths.Root follows ApplicationData, which on Linux is
/// $XDG_CONFIG_HOME, so services created after this see an empty %APPDATA%\Detour (created, as the
/// licence services do at start-up).
/// </summary>
public sealed class TestDataFolder : IDisposable
{
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public TestDataFolder()
    {
        ConfigHome = Directory.CreateTempSubdirectory("detour-test-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        Directory.CreateDirectory(Root);
    }

    public string ConfigHome { get; }

    public string Root => AppDataPaths.Root;

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        try
        {
            Directory.Delete(ConfigHome, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}
