using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IWinwsArgumentsBuilder
{
    /// <summary>
    /// The winws argument line for the strategy, its placeholders expanded (see WinwsArgumentsBuilder).
    /// </summary>
    string Build(BypassStrategy strategy);
}
