using CommunityToolkit.Mvvm.ComponentModel;

namespace Detour.Infrastructure.Navigation;

public interface INavigationService
{
    ObservableObject? CurrentViewModel { get; }

    /// <summary>
    /// Raised on every NavigateTo, even when the same view model instance comes back.
    /// </summary>
    event EventHandler? CurrentViewModelChanged;

    /// <summary>
    /// Throws if the view model is not registered in the container.
    /// </summary>
    void NavigateTo<TViewModel>()
        where TViewModel : ObservableObject;
}
