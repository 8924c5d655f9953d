/*
 * Exercises licence handling end to end: trial activation and how it persists, rejection of an
 * edited licence file, validation messages for bad codes, server refusal with a queued sync,
 * revocation through the server's list, and install registration. Each test builds LicenseService
 * with revocation, remote and sync services, the last two sharing one RemoteLicenseService. It
 * runs over a fresh TestDataFolder, so files such as license.json start absent.
 */
using System.Buffers.Binary;
using System.Text.Json;
using System.Text.Json.Nodes;
using Detour.Core.Licensing;
using Detour.Models;
using Detour.Core.Localization;
using Detour.Services.App;
using Detour.Tests.TestSupport;
using Detour.ViewModels.Activation;

namespace Detour.Tests.Licensing;

/// <summary>
/// The licence gate as the program joins it, against the licence server stand-in: each test starts
/// with a fresh data folder, behind the gate.
/// </summary>
public sealed class LicenseGateTests
{
    /// <summary>
    /// The sync service is handed back as well so that a test can force a re-send.
    /// </summary>
    private static LicenseService CreateLicenseService(out LicenseSyncService sync)
    {
        var remote = new RemoteLicenseService();
        sync = new LicenseSyncService(remote);
        return new LicenseService(new LicenseRevocationService(), remote, sync);
    }

    private static LicenseService CreateLicenseService() => CreateLicenseService(out _);

    /// <summary>A code of the CP9F shape with an all-zero tag: never signed with the key.</summary>
    private static string UnsignedCode(byte version, uint machineHash)
    {
        // Layout: the version goes in byte 0, the machine hash big-endian in bytes 1 to 4, byte 6
        // is set, and every other byte stays zero.
        var blob = new byte[14];
        blob[0] = version;
        BinaryPrimitives.WriteUInt32BigEndian(blob.AsSpan(1), machineHash);
        blob[6] = 30;
        // 14 bytes give 28 hex characters, which are cut into seven groups of four after the
        // prefix.
        var hex = Convert.ToHexString(blob);
        return "CP9F-" + string.Join('-', Enumerable.Range(0, 7).Select(i => hex.Substring(i * 4, 4)));
    }

    [Fact]
    public void FreshDataFolderGetsTheOneDayTrialOnce()
    {
        using var folder = new TestDataFolder();
        var license = CreateLicenseService();
        // A fresh folder holds no licence until the trial is taken.
        Assert.False(license.IsActive());

        Assert.True(license.TryActivateTrialIfEligible());
        var status = license.GetStatus();
        Assert.True(status is { IsActive: true, IsTrial: true });
        // The expiry must fall between 23.9 hours and one day from now, which allows for the time
        // spent since activation.
        Assert.InRange(status.ExpiresAtUtc!.Value, DateTime.UtcNow.AddHours(23.9), DateTime.UtcNow.AddDays(1));

        // After a restart the signed licence file still holds the trial, and there is no second one.
        var restarted = CreateLicenseService();
        Assert.True(restarted.IsActive());
        Assert.False(restarted.TryActivateTrialIfEligible());
    }

    [Fact]
    public void EditedLicenseFileIsNotTrusted()
    {
        using var folder = new TestDataFolder();
        CreateLicenseService().TryActivateTrialIfEligible();
        var path = Path.Combine(folder.Root, "license.json");
        var state = JsonNode.Parse(File.ReadAllText(path))!;
        // Moving the expiry a year ahead changes the stored content without re-signing it, so the
        // new service below does not accept the file.
        state["ExpiresAtUtc"] = DateTime.UtcNow.AddYears(1);
        File.WriteAllText(path, state.ToJsonString());

        Assert.False(CreateLicenseService().IsActive());
    }

    [Fact]
    public async Task BlankMalformedAndForeignCodesGetTheirMessagesAndNoLicence()
    {
        using var folder = new TestDataFolder();
        var license = CreateLicenseService();
        var here = MachineFingerprint.CurrentHash;
        (string Code, string Message)[] cases =
        [
            ("  ", AppCopy.License.EnterCode),
            ("CP9F-12AB-34CD", AppCopy.License.InvalidOrCorrupted),
            (UnsignedCode(1, here), AppCopy.License.LegacyFormat),
            (UnsignedCode(3, here ^ 1), AppCopy.License.WrongMachine),
            (UnsignedCode(3, here), AppCopy.License.InvalidOrCorrupted),
        ];

        // Blank input gives EnterCode and the short code InvalidOrCorrupted. Version 1 gives
        // LegacyFormat. Version 3 with the hash off in its lowest bit gives WrongMachine, reported
        // ahead of the unsigned tag. Version 3 for this machine gives InvalidOrCorrupted.
        foreach (var (code, message) in cases)
        {
            Assert.False(ActivationCodeCodec.TryValidate(code, here, out int _, out _, out var error));
            Assert.Equal(message, error);
            // Activation refuses every one of these codes as well, so no licence is stored.
            Assert.False((await license.ActivateAsync(code)).Success);
        }

        Assert.False(license.IsActive());
    }

    [Fact]
    public async Task ActivateGetsTheServersRefusalAndTheCodeWaitsInTheSyncQueue()
    {
        using var folder = new TestDataFolder();
        var license = CreateLicenseService(out var sync);
        var viewModel = new ActivationViewModel(license) { Code = "CP9F-0000-1111-2222-3333-4444-5555-6666" };

        await viewModel.ActivateCommand.ExecuteAsync(null);

        // The server's own text is wrapped into the ServerRejected message.
        Assert.Equal(string.Format(AppCopy.License.ServerRejected, "Code not found."), viewModel.StatusMessage);
        Assert.False(license.IsActive());
        // A re-send that the server refuses again, but not for good, keeps the entry.
        await sync.ForceSyncAsync();
        // The queue file in the data folder still holds a single entry, with the refused code and
        // this machine's id.
        var queue = JsonSerializer.Deserialize<PendingLicenseSyncQueue>(
            File.ReadAllText(Path.Combine(folder.Root, "pending-license-sync.json")))!;
        var entry = Assert.Single(queue.Entries);
        Assert.Equal((viewModel.Code, license.MachineId), (entry.Code, entry.MachineId));
    }

    [Fact]
    public async Task RevocationListNamingThisMachineRevokesItAndWipesTheLicenseFile()
    {
        using var folder = new TestDataFolder();
        var license = CreateLicenseService();
        license.TryActivateTrialIfEligible();
        var licensePath = Path.Combine(folder.Root, "license.json");
        Assert.True(File.Exists(licensePath));

        var listPath = TestLicenseServer.Server.RevocationListPath;
        // The list names this machine by its id in lower case.
        File.WriteAllText(listPath, JsonSerializer.Serialize(new { revokedMachineIds = new[] { license.MachineId.ToLowerInvariant() } }));
        try
        {
            var status = license.GetStatus();
            // Reading the status applies the revocation: the licence is inactive, the text shows
            // Revoked, and license.json is removed.
            Assert.Equal((false, AppCopy.License.Revoked), (status.IsActive, status.DisplayText));
            Assert.False(File.Exists(licensePath));
            // Later activation attempts are refused with the same message, and a new service
            // cannot take a fresh trial.
            Assert.Equal(AppCopy.License.Revoked, (await license.ActivateAsync("CP9F-0000")).Message);
            Assert.False(CreateLicenseService().TryActivateTrialIfEligible());
        }
        finally
        {
            File.Delete(listPath);
        }
    }

    [Fact]
    public async Task InstallRegistrationReachesTheServer()
    {
        await new InstallRegistrationService().RegisterOnStartupAsync();

        Assert.Equal(Environment.MachineName, TestLicenseServer.Server.Installs[MachineFingerprint.DisplayId].Hostname);
    }
}
