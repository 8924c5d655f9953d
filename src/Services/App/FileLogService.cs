/*
 * Appends timestamped lines to per-channel log files in the data folder's logs directory and reads
 * back a file's last lines. Append creates the folder and a writer on a channel's first use and
 * keeps that writer in a map, all under one lock. ReadRecentLines opens its own read stream
 * outside that lock. Dispose closes every writer, and a later Append opens a fresh one.
 */
using System.Text;
using Detour.Core.Constants;

namespace Detour.Services.App;

/// <summary>
/// One open writer per channel, shared for reading so a log can be read while it grows. A write that
/// fails is dropped: logging never stops the caller.
/// </summary>
public sealed class FileLogService : IFileLogService
{
    /// <summary>
    /// Case-insensitive keys match Windows file names, so "Bypass" and "bypass" share one writer
    /// and file.
    /// </summary>
    private readonly Dictionary<string, StreamWriter> _writers = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();

    private static string GetPath(string channel) => Path.Combine(AppDataPaths.Root, "logs", channel + ".log");

    public void Append(string channel, string line)
    {
        lock (_gate)
        {
            try
            {
                if (!_writers.TryGetValue(channel, out var writer))
                {
                    var path = GetPath(channel);
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    // Append mode creates a missing file and writes at its end; ReadWrite sharing
                    // lets ReadRecentLines open the file while this writer holds it.
                    var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = true };
                    _writers[channel] = writer;
                }

                writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}");
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public IReadOnlyList<string> ReadRecentLines(string channel, int maxLines)
    {
        var path = GetPath(channel);
        if (!File.Exists(path))
        {
            return [];
        }

        var lines = new Queue<string>();
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = new StreamReader(stream);
        // Keeps only the last maxLines lines by dropping from the front while reading: with
        // maxLines 3 and lines a to e, the queue ends as c, d, e.
        while (reader.ReadLine() is { } line)
        {
            lines.Enqueue(line);
            if (lines.Count > maxLines)
            {
                lines.Dequeue();
            }
        }

        return [.. lines];
    }

    public void Dispose()
    {
        lock (_gate)
        {
            foreach (var writer in _writers.Values)
            {
                writer.Dispose();
            }

            _writers.Clear();
        }
    }
}
