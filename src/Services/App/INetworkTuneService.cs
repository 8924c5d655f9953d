namespace Detour.Services.App;

/// <summary>
/// Quick network actions on the active adapters. They need administrator rights and block until
/// the commands end.
/// </summary>
public interface INetworkTuneService
{
    NetworkTuneResult DisableIpv6OnActiveAdapters();

    NetworkTuneResult EnableIpv6OnActiveAdapters();

    NetworkTuneResult SetPublicDns(string primary, string secondary);

    NetworkTuneResult RestoreDhcpDns();

    NetworkTuneResult FlushDns();
}
