namespace Detour.Services.App;

/// <summary>Dev-only license admin operations (remote generate-code).</summary>
public interface ILicenseAdminService
{
    /// <summary>Whether this install has developer admin mode unlocked.</summary>
    bool IsAuthorized { get; }

    /// <summary>Raised when <see cref="IsAuthorized"/> changes without restart.</summary>
    event EventHandler? AuthorizationChanged;

    /// <summary>Unlocks the generator for the current session.</summary>
    bool TryUnlockSession(string login, string password);

    /// <summary>Generates an activation code for the given machine ID.</summary>
    string GenerateCode(string machineDisplayId, int days, int hours, int minutes, bool lifetime);
}
