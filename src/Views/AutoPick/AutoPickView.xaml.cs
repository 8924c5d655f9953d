/*
 * Hosts the auto-pick results grid and builds its column headers in code from the view model's
 * localized titles. It subscribes on load and unsubscribes on unload. Whenever one of the seven
 * title properties changes, it rebuilds all headers.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.AutoPick;

namespace Detour.Views.AutoPick;

public partial class AutoPickView : UserControl
{
    public AutoPickView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is not AutoPickViewModel viewModel)
        {
            return;
        }

        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        ApplyColumnHeaders(viewModel);
        // Headers are set before the view model is told the view is active.
        viewModel.OnViewActivated();
    }

    /// <summary>
    /// The view model outlives the view, so the handler goes with the view; the next load adds it again.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is AutoPickViewModel viewModel)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not AutoPickViewModel viewModel)
        {
            return;
        }

        // Any single title change rebuilds all seven headers. The order of this check does not
        // follow the column order.
        if (e.PropertyName is nameof(AutoPickViewModel.ColStrategy)
            or nameof(AutoPickViewModel.ColTelegram)
            or nameof(AutoPickViewModel.ColDiscord)
            or nameof(AutoPickViewModel.ColYouTube)
            or nameof(AutoPickViewModel.ColTwitch)
            or nameof(AutoPickViewModel.ColGitHub)
            or nameof(AutoPickViewModel.ColScore))
        {
            ApplyColumnHeaders(viewModel);
        }
    }

    private void ApplyColumnHeaders(AutoPickViewModel viewModel)
    {
        // With fewer than seven columns the fixed indices below would not fit, so headers are left
        // unchanged.
        if (ResultsGrid.Columns.Count < 7)
        {
            return;
        }

        ResultsGrid.Columns[0].Header = CreateHeader(viewModel.ColStrategy, viewModel.ColStrategy);
        // Service columns show a fixed two-letter code and put the localized name in the tooltip.
        // The order is Discord, YouTube, Telegram, Twitch, GitHub. Strategy and score show their
        // full title in both places.
        ResultsGrid.Columns[1].Header = CreateHeader("DC", viewModel.ColDiscord);
        ResultsGrid.Columns[2].Header = CreateHeader("YT", viewModel.ColYouTube);
        ResultsGrid.Columns[3].Header = CreateHeader("TG", viewModel.ColTelegram);
        ResultsGrid.Columns[4].Header = CreateHeader("TW", viewModel.ColTwitch);
        ResultsGrid.Columns[5].Header = CreateHeader("GH", viewModel.ColGitHub);
        ResultsGrid.Columns[6].Header = CreateHeader(viewModel.ColScore, viewModel.ColScore);
    }

    /// <summary>
    /// A TextBlock is used as the header so the tooltip can hold the full title while the header
    /// text stays short.
    /// </summary>
    private static TextBlock CreateHeader(string shortTitle, string fullTitle)
    {
        return new TextBlock
        {
            Text = shortTitle,
            ToolTip = fullTitle,
            HorizontalAlignment = HorizontalAlignment.Center
        };
    }
}
