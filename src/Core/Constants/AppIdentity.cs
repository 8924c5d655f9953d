/*
 * Holds the product name that AppDataPaths uses for the data folder.
 */
namespace Detour.Core.Constants;

public static class AppIdentity
{
    public const string Name = "Detour";
}
