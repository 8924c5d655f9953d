/*
 * Immutable display data for one service chip: name, icon, initial and three brushes.
 */
using System.Windows.Media;

namespace Detour.Models.Home;

public sealed record SupportedServiceChip(
    string Name,
    string Icon,
    string Initial,
    Brush AccentBrush,
    Brush SoftBackground,
    Brush BorderBrush);
