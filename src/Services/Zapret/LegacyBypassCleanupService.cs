using Detour.Core.Constants;

namespace Detour.Services.Zapret;

public sealed class LegacyBypassCleanupService : ILegacyBypassCleanupService
{
    public IReadOnlyList<string> FindConflictingServices() =>
        LegacyBypassConstants.ConflictingServiceNames.Where(ProcessHelper.ServiceExists).ToList();

    public IReadOnlyList<string> RemoveConflictingServices()
    {
        var removed = new List<string>();
        foreach (var name in FindConflictingServices())
        {
            ProcessHelper.RunHiddenWithOutput("sc.exe", $"stop \"{name}\"");
            ProcessHelper.RunHiddenWithOutput("sc.exe", $"delete \"{name}\"");
            if (!ProcessHelper.ServiceExists(name))
                removed.Add(name);
        }

        return removed;
    }
}
