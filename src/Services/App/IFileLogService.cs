namespace Detour.Services.App;

public interface IFileLogService : IDisposable
{
    /// <summary>
    /// Appends one line to the channel's file, logs\&lt;channel&gt;.log in the data folder.
    /// </summary>
    void Append(string channel, string line);

    IReadOnlyList<string> ReadRecentLines(string channel, int maxLines);
}
