namespace Detour.Services.Zapret;

public interface IZapretBootstrapService
{
    /// <summary>
    /// Lays out the bundled zapret files in the data folder. Safe to call from several threads and
    /// again before every start; never throws.
    /// </summary>
    void EnsureInitialized();
}
