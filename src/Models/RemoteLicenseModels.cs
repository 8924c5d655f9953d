/*
 * Shapes for the remote license service: a generated-code reply, a read-only license snapshot and
 * an activation reply. The activation reply reports through Success and Message, while the code
 * reply uses Ok and Error.
 */
namespace Detour.Models;

public sealed class RemoteGenerateCodeResponse
{
    public bool Ok { get; set; }
    public string MachineId { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Error { get; set; } = string.Empty;
}

public sealed record RemoteLicenseSnapshot
{
    public bool Active { get; init; }
    public bool Revoked { get; init; }
    public bool IsLifetime { get; init; }
    public DateTime? ExpiresAtUtc { get; init; }
    public string Message { get; init; } = string.Empty;
    /// <summary>
    /// Takes the UTC time of construction unless an object initializer supplies a value.
    /// </summary>
    public DateTime FetchedAtUtc { get; init; } = DateTime.UtcNow;
}

public sealed class RemoteLicenseActivateResponse
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public bool IsLifetime { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
}
