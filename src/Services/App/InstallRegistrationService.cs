/*
 * Sends this machine's display id and host name to the license registration URL as JSON, once per
 * call. The call is skipped when the server constants are not configured or the URL is blank. Any
 * failure, including a non-success status, is swallowed, so the caller never learns whether
 * registration succeeded.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Detour.Core.Constants;
using Detour.Core.Licensing;

namespace Detour.Services.App;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Soft block — registration failures are silent.")]
public sealed class InstallRegistrationService : IInstallRegistrationService
{
    /// <summary>
    /// A single shared client with a 10-second timeout and a fixed User-Agent header is reused for
    /// every request.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(10),
        DefaultRequestHeaders = { { "User-Agent", "Detour-InstallRegister" } },
    };

    public async Task RegisterOnStartupAsync(CancellationToken cancellationToken = default)
    {
        if (!ServerConstants.IsConfigured ||
            string.IsNullOrWhiteSpace(ServerConstants.LicenseRegisterUrl))
        {
            return;
        }

        try
        {
            // The anonymous type's property names become the JSON field names, so machine_id and
            // hostname are sent exactly as spelled here.
            var payload = new
            {
                machine_id = MachineFingerprint.DisplayId,
                hostname = InstallMetadata.Hostname,
            };

            using HttpResponseMessage response = await HttpClient
                .PostAsJsonAsync(ServerConstants.LicenseRegisterUrl, payload, cancellationToken)
                .ConfigureAwait(false);

            // Turns a non-2xx reply into an exception, which the catch below swallows along with
            // network errors and cancellation.
            response.EnsureSuccessStatusCode();
        }
        catch
        {
            // Soft fail — never block desktop UX
        }
    }
}
