using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.Telegram;

namespace Detour.Views.Telegram;

public partial class TelegramView : UserControl
{
    public TelegramView()
    {
        InitializeComponent();
        // Start stays disabled until the view model has refreshed once, so every return to the
        // page activates it again.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is TelegramViewModel viewModel)
        {
            viewModel.OnViewActivated();
        }
    }
}
