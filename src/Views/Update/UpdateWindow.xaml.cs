using System.Windows;
using Detour.Services.App;
using Detour.ViewModels.Update;

namespace Detour.Views.Update;

/// <summary>
/// Диалоговое окно проверки и установки обновления Detour.
/// После успешной установки окно закрывается, чтобы загрузщик мог завершить приложение.
/// </summary>
public partial class UpdateWindow
{
    private UpdateWindowViewModel _viewModel = null!;

    /// <summary>
    /// Инициализирует экземпляр <see cref="UpdateWindow"/>.
    /// </summary>
    public UpdateWindow(IAppUpdateService updateService)
    {
        InitializeComponent();
        // The view model gets Close so it can close the window after installing.
        _viewModel = new UpdateWindowViewModel(updateService, Close);
        DataContext = _viewModel;
        Loaded += OnLoadedAsync;
    }

    /// <summary>
    /// The check starts once the window has loaded. As async void, an exception from it is not
    /// caught here.
    /// </summary>
    private async void OnLoadedAsync(object sender, RoutedEventArgs e) =>
        await _viewModel.RunStartupUpdateAsync();
}
