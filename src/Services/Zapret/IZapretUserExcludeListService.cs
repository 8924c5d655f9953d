/*
 * Holds user-excluded domains, readable as a list or as text and settable from text.
 */
namespace Detour.Services.Zapret;

public interface IZapretUserExcludeListService
{
    IReadOnlyList<string> GetDomains();

    string GetDomainsText();

    void SetDomainsFromText(string text);

    void EnsureImportedFromFile();

    bool HasActiveDomains();
}
