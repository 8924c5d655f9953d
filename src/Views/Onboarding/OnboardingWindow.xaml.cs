/*
 * Shows onboarding as a dialog titled from AppCopy. The view model's Completed event closes it
 * with DialogResult true.
 */
using System.Windows;
using Detour.Core.Localization;
using Detour.ViewModels.Onboarding;

namespace Detour.Views.Onboarding;

public partial class OnboardingWindow
{
    public OnboardingWindow(OnboardingViewModel viewModel)
    {
        InitializeComponent();
        Title = AppCopy.Onboarding.WindowTitle;
        DataContext = viewModel;
        viewModel.Completed += (_, _) =>
        {
            // Assigning DialogResult requires the window to have been opened with ShowDialog.
            DialogResult = true;
            Close();
        };
    }
}
