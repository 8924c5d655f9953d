using System.Windows;
using Detour.ViewModels.Onboarding;
using Detour.Views.Onboarding;

namespace Detour.Services.App;

/// <summary>
/// Reruns the first-run setup from Settings. Each run gets a new window from the factory, because a
/// closed WPF window cannot be shown again.
/// </summary>
public sealed class OnboardingFlowService : IOnboardingFlowService
{
    private readonly Func<OnboardingWindow> _windowFactory;

    public OnboardingFlowService(Func<OnboardingWindow> windowFactory)
    {
        _windowFactory = windowFactory;
    }

    public bool RunAgain()
    {
        var window = _windowFactory();
        // Reset loads the saved choices, so the wizard starts from what the user picked last time.
        ((OnboardingViewModel)window.DataContext).Reset();
        window.Owner = Application.Current?.MainWindow;
        return window.ShowDialog() == true;
    }
}
