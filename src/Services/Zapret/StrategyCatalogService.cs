using System.Text.Json;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Reads strategies.json from the data folder, falling back to the catalog shipped beside the exe
/// when the data copy is missing or unreadable (onboarding lists strategies before the bootstrap
/// has laid out the data folder). Arguments use the placeholders described on WinwsArgumentsBuilder.
/// </summary>
public sealed class StrategyCatalogService(IZapretPaths paths)
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public StrategyCatalog LoadCatalog() =>
        TryRead(paths.StrategiesCatalogFile)
        ?? TryRead(Path.Combine(paths.BundledRoot, "strategies.json"))
        ?? new StrategyCatalog();

    private static StrategyCatalog? TryRead(string path)
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<StrategyCatalog>(File.ReadAllText(path), JsonOptions)
                : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }
}
