/*
 * Gates activation-code generation behind either machine-level authorization or a session unlock
 * with credentials. GenerateCode checks authorization, the machine id format and the grant, then
 * asks the remote service for a code. A code is returned only when the server reports success with
 * a non-blank code; every other outcome throws InvalidOperationException.
 */
using Detour.Core.Licensing;
using Detour.Models.App;

namespace Detour.Services.App;

public sealed class LicenseAdminService : ILicenseAdminService
{
    private readonly IRemoteLicenseService _remote;
    /// <summary>
    /// Once set, it stays true for the lifetime of this instance, since nothing here resets it.
    /// </summary>
    private bool _sessionUnlocked;

    public LicenseAdminService(IRemoteLicenseService remote)
    {
        _remote = remote;
    }

    public event EventHandler? AuthorizationChanged;

    public bool IsAuthorized =>
        LicenseAdminConfig.IsMachineAuthorized() || _sessionUnlocked;

    public bool TryUnlockSession(string login, string password)
    {
        // Credentials are checked before the unlock state, so wrong credentials return false even
        // in an already unlocked session.
        if (!LicenseAdminConfig.VerifyUnlockCredentials(login, password))
        {
            return false;
        }

        // Repeated successful unlocks return true without raising AuthorizationChanged again; the
        // event fires only on the first transition.
        if (_sessionUnlocked)
        {
            return true;
        }

        _sessionUnlocked = true;
        AuthorizationChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public string GenerateCode(string machineDisplayId, int days, int hours, int minutes, bool lifetime)
    {
        if (!IsAuthorized)
        {
            throw new InvalidOperationException(
                "Генератор кодов недоступен. Разблокируйте режим разработчика.");
        }

        if (!MachineFingerprint.TryParseDisplayId(machineDisplayId, out _))
        {
            throw new FormatException("ID компьютера должен быть в формате XXXX-XXXX.");
        }

        // For a lifetime grant the day, hour and minute values are ignored here, though they are
        // still passed unchanged to the remote call.
        LicenseGrant grant = lifetime
            ? LicenseGrant.Lifetime
            : LicenseGrant.FromComponents(days, hours, minutes);

        // The grant is validated before any network request is made.
        grant.Validate();

        if (_remote.IsConfigured && LicenseAdminConfig.HasRemoteAdminApiKey)
        {
            // Blocks the calling thread until the server replies, because the async call is waited
            // on synchronously.
            RemoteGenerateCodeResponse response = _remote
                .TryGenerateCodeAsync(machineDisplayId, days, hours, minutes, lifetime)
                .GetAwaiter()
                .GetResult();

            if (response is not null && response.Ok && !string.IsNullOrWhiteSpace(response.Code))
            {
                return response.Code.Trim();
            }

            // A server-supplied error text becomes the exception message; a null response or one
            // with no error falls through to the generic unavailable message.
            if (response is not null && !string.IsNullOrWhiteSpace(response.Error))
            {
                throw new InvalidOperationException(response.Error);
            }
        }

        throw new InvalidOperationException("Генератор кодов недоступен без подключения к серверу.");
    }
}
