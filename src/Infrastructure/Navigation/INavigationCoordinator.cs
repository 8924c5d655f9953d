namespace Detour.Infrastructure.Navigation;

public interface INavigationCoordinator
{
    event EventHandler<NavigationChangedEventArgs>? Navigating;

    event EventHandler<NavigationChangedEventArgs>? Navigated;

    /// <summary>
    /// An unknown section id opens the home page.
    /// </summary>
    void NavigateTo(string sectionId);
}
