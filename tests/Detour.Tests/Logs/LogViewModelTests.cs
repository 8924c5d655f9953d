/*
 * Checks that the log page shows one source at a time, starting with the bypass process log, and
 * that clearing empties only the source being shown while the total still counts both.
 */
using Detour.Services.Telegram;
using Detour.Tests.TestSupport;
using Detour.ViewModels.Logs;

namespace Detour.Tests.Logs;

public sealed class LogViewModelTests
{
    [Fact]
    public void SwitchingSourceShowsThatLogAndClearEmptiesOnlyIt()
    {
        using var rig = new BypassRig();
        using var telegram = new TelegramProxyHostService(rig.FileLog);
        rig.Process.AppendLog("winws started");
        telegram.AppendLog("proxy listening");
        telegram.AppendLog("client connected");
        // The tray service names a WPF Window, so it has no stand-in here; these paths never notify.
        using var logs = new LogViewModel(rig.Process, telegram, null!);

        Assert.EndsWith("winws started", Assert.Single(logs.LogLines));
        // The total counts the lines of both sources, 1 + 2 = 3, while only the process line is
        // listed.
        Assert.Equal(3, logs.TotalLogLineCount);

        // Index 1 is the Telegram proxy log.
        logs.SelectedSourceOption = logs.SourceOptions[1];
        Assert.Equal(telegram.GetRecentLogs(), logs.LogLines);

        logs.ClearLogsCommand.Execute(null);
        Assert.Empty(telegram.GetRecentLogs());
        Assert.Single(rig.Process.GetRecentLogs());
        Assert.False(logs.HasLogLines);
        // After the proxy log is cleared, the total falls to the process log's single line.
        Assert.Equal(1, logs.TotalLogLineCount);
    }
}
