using System.Security.Cryptography;
using System.Text.Json;

namespace Detour.Core.Security;

/// <summary>
/// Small files encrypted with DPAPI for the current Windows user, so they can't be read or edited by
/// hand. A read that fails (missing, damaged or undecryptable file, or no DPAPI on this system)
/// returns its fallback; a write that fails is dropped.
/// </summary>
public static class ProtectedLocalStore
{
    public static bool ReadFlag(string path, bool fallback)
    {
        var bytes = Read(path);
        return bytes is { Length: 1 } ? bytes[0] == 1 : fallback;
    }

    public static void WriteFlag(string path, bool value) => Write(path, [value ? (byte)1 : (byte)0]);

    public static T? ReadJson<T>(string path, JsonSerializerOptions options) where T : class
    {
        var bytes = Read(path);
        try
        {
            return bytes is null ? null : JsonSerializer.Deserialize<T>(bytes, options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static void WriteJson<T>(string path, T value, JsonSerializerOptions options) =>
        Write(path, JsonSerializer.SerializeToUtf8Bytes(value, options));

    private static byte[]? Read(string path)
    {
        try
        {
            return File.Exists(path)
                ? ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser)
                : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or PlatformNotSupportedException)
        {
            return null;
        }
    }

    private static void Write(string path, byte[] data)
    {
        try
        {
            var protectedBytes = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, protectedBytes);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or PlatformNotSupportedException)
        {
        }
    }
}
