/*
 * Contract for attaching global hotkeys to a window and re-reading them.
 */
using System.Windows;

namespace Detour.Services.App;

public interface IGlobalHotkeyService : IDisposable
{
    void Initialize(Window window);

    void Reload();
}
