using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Detour.Tests.Checks;

/// <summary>
/// A self-signed TLS certificate for one host name, trusted through the current user's Root store
/// (which .NET on Linux honours) until disposed. The key lives only in memory.
/// </summary>
internal sealed class TrustedCertificate : IDisposable
{
    private readonly X509Certificate2 _publicPart;

    public TrustedCertificate(string hostName)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={hostName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(hostName);
        request.CertificateExtensions.Add(names.Build());
        Certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        _publicPart = X509CertificateLoader.LoadCertificate(Certificate.RawData);
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(_publicPart);
    }

    public X509Certificate2 Certificate { get; }

    public void Dispose()
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(_publicPart);
        Certificate.Dispose();
    }
}
