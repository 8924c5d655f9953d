/*
 * Decides whether the bypass may start and collects the reasons it may not, each flagged as
 * blocking or advisory. RunChecks stops at the first item if the installation is not valid;
 * otherwise it gathers all remaining problems. Along the way it removes any conflicting services
 * it finds before recording those that remain. EnsureCanStart initialises first, then runs the
 * checks and throws with only the blocking items.
 */
using Detour.Infrastructure;
using Detour.Models.Zapret;
using Detour.Services.App;
using System.IO;
using System.Linq;

namespace Detour.Services.Zapret;

public sealed class ZapretPreflightService : IZapretPreflightService
{
    private readonly IZapretPaths _paths;
    private readonly IZapretBootstrapService _bootstrapService;
    private readonly IZapretStatusService _statusService;
    private readonly ICurlAvailabilityService _curlAvailability;
    private readonly ILicenseService _licenseService;
    private readonly ILegacyBypassCleanupService _legacyBypassCleanup;

    public ZapretPreflightService(
        IZapretPaths paths,
        IZapretBootstrapService bootstrapService,
        IZapretStatusService statusService,
        ICurlAvailabilityService curlAvailability,
        ILicenseService licenseService,
        ILegacyBypassCleanupService legacyBypassCleanup)
    {
        _paths = paths;
        _bootstrapService = bootstrapService;
        _statusService = statusService;
        _curlAvailability = curlAvailability;
        _licenseService = licenseService;
        _legacyBypassCleanup = legacyBypassCleanup;
    }

    public IReadOnlyList<PreflightCheckResult> RunChecks()
    {
        var items = new List<PreflightCheckResult>();

        // The early return matters because the driver check below enumerates bin without testing
        // that it exists, which would throw DirectoryNotFoundException; a valid installation
        // guarantees the folder.
        if (!_paths.IsValidInstallation)
        {
            items.Add(new PreflightCheckResult("Компоненты", "Файлы обхода не подготовлены.", true));
            return items;
        }

        if (!AdminElevationHelper.IsRunningAsAdministrator())
        {
            items.Add(new PreflightCheckResult(
                "Права администратора",
                "Запустите Detour от имени администратора.",
                true));
        }

        if (!_licenseService.IsActive())
        {
            items.Add(new PreflightCheckResult(
                Core.Localization.AppCopy.SettingsUi.SectionLicense,
                _licenseService.GetStatus().DisplayText,
                true));
        }

        var hasDriver = Directory.EnumerateFiles(_paths.BinDirectory, "*.sys").Any();
        if (!hasDriver)
            items.Add(new PreflightCheckResult("WinDivert", "Драйвер WinDivert не найден.", true));

        if (!ProcessHelper.IsServiceRunning("BFE"))
            items.Add(new PreflightCheckResult("BFE", "Служба Base Filtering Engine не запущена.", true));

        // Removal is attempted once and the list is read again, so only services that survive
        // removal are reported, and running the checks can itself change the machine.
        var conflicts = _legacyBypassCleanup.FindConflictingServices();
        if (conflicts.Count > 0)
        {
            _legacyBypassCleanup.RemoveConflictingServices();
            conflicts = _legacyBypassCleanup.FindConflictingServices();
        }

        if (conflicts.Count > 0)
        {
            items.Add(new PreflightCheckResult(
                "Конфликты",
                "Найдены службы: " + string.Join(", ", conflicts) + ".",
                true));
        }

        var status = _statusService.GetStatus();
        // A running background service blocks a manual start.
        if (status.IsServiceRunning)
        {
            items.Add(new PreflightCheckResult(
                "Фоновая служба",
                "Служба Windows уже запущена. Остановите её перед ручным запуском.",
                true));
        }
        _curlAvailability.Refresh();
        // A missing curl is the only non-blocking item, so it is listed but never stops a start.
        if (!_curlAvailability.IsAvailable)
        {
            items.Add(new PreflightCheckResult(
                "curl.exe",
                _curlAvailability.StatusMessage,
                false));
        }
        return items;
    }

    public void EnsureCanStart()
    {
        // Called before RunChecks, whose first test is the installation check. If any blocking
        // item remains, the exception carries exactly those items and drops the advisory ones.
        _bootstrapService.EnsureInitialized();
        var checks = RunChecks().Where(c => c.IsBlocking).ToList();
        if (checks.Count > 0)
            throw new PreflightException(checks);
    }
}
