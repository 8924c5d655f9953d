using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Detour.Tests.TestSupport;

/// <summary>
/// A self-signed TLS certificate for the tests' loopback servers, with names for localhost,
/// 127.0.0.1 and any extra host names or IPs given. It is trusted through the current user's Root
/// store, which .NET on Linux honours, so the program's own HttpClients accept it; the store entry is
/// removed when the test process exits. The key exists only in memory. Each certificate has its own
/// subject, so a chain is never built from another test certificate that shares its name.
/// </summary>
public static class LoopbackCertificate
{
    private static readonly List<X509Certificate2> Trusted = [];

    static LoopbackCertificate() => AppDomain.CurrentDomain.ProcessExit += (_, _) => Untrust();

    public static X509Certificate2 Create(params string[] extraNames)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN=Detour tests loopback {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        foreach (var name in extraNames)
        {
            if (IPAddress.TryParse(name, out var address))
                names.AddIpAddress(address);
            else
                names.AddDnsName(name);
        }

        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(7));

        var publicPart = X509CertificateLoader.LoadCertificate(certificate.RawData);
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(publicPart);
        }

        lock (Trusted)
            Trusted.Add(publicPart);
        return certificate;
    }

    private static void Untrust()
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        lock (Trusted)
        {
            foreach (var certificate in Trusted)
                store.Remove(certificate);
        }
    }
}
