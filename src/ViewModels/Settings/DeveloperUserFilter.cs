/*
 * Lists the four user filter choices: all, active, not activated and revoked.
 */
using System.Windows;
using Detour.Models.Admin;
using Detour.Services;

namespace Detour.ViewModels.Settings;

public enum DeveloperUserFilter
{
    All,
    Active,
    NotActivated,
    Revoked
}
