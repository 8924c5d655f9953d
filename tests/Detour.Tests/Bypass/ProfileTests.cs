/*
 * Tests that provider and scenario profiles resolve the first strategy available in the catalog
 * they are given and carry their filter modes.
 */
using Detour.Models.Zapret;
using Detour.Services.Zapret;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Bypass;

public sealed class ProfileTests
{
    [Fact]
    public void ProviderAndScenarioResolveTheirFirstAvailableStrategy()
    {
        using var rig = new BypassRig();
        var strategies = rig.Strategies.GetStrategies();
        var providers = new ProviderProfileService();
        var scenarios = new ScenarioProfileService();

        Assert.Equal("general-мгтс", providers.ResolveBestStrategy(providers.GetById("MGTS")!, strategies)?.Id);
        var gaming = scenarios.GetById("gaming")!;
        Assert.Equal("gaming", scenarios.ResolveBestStrategy(gaming, strategies)?.Id);
        Assert.Equal(GameFilterMode.UdpOnly, gaming.GameFilterMode);
        Assert.Equal(IpsetFilterMode.Any, gaming.IpsetMode);
        Assert.Null(scenarios.GetById("minimal")!.GameFilterMode);

        var withoutMgts = strategies.Where(s => s.Id != "general-мгтс").ToList();
        // Lookup by id ignores case. Without general-мгтс the provider falls back to general-alt,
        // an empty list gives null, and a null id finds no profile.
        Assert.Equal("general-alt", providers.ResolveBestStrategy(providers.GetById("mgts")!, withoutMgts)?.Id);
        Assert.Null(providers.ResolveBestStrategy(providers.GetById("mgts")!, []));
        Assert.Null(providers.GetById(null));
    }
}
