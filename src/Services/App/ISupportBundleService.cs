namespace Detour.Services.App;

public interface ISupportBundleService
{
    /// <summary>
    /// Returns the path of the zip it wrote.
    /// </summary>
    Task<string> CreateBundleAsync(CancellationToken cancellationToken = default);
}
