/*
 * Walks the onboarding wizard from its reset state to the end and checks, through a new settings
 * service, that finishing raised Completed and stored completion, auto-start and the chosen
 * strategy.
 */
using Detour.Services.App;
using Detour.Tests.TestSupport;
using Detour.ViewModels.Onboarding;

namespace Detour.Tests.Settings;

public sealed class OnboardingTests
{
    [Fact]
    public void FinishingTheWizardSavesCompletionAndTheChosenStrategy()
    {
        using var rig = new BypassRig();
        var wizard = new OnboardingViewModel(rig.Settings, rig.Strategies);
        var completed = false;
        wizard.Completed += (_, _) => completed = true;

        // As OnboardingFlowService does before showing the window again.
        wizard.Reset();
        // The third Next press, made on the last step, finishes the wizard instead of advancing.
        wizard.NextCommand.Execute(null);
        wizard.SelectedStrategy = wizard.Strategies[^1];
        wizard.NextCommand.Execute(null);
        wizard.AutoStartBypass = true;
        Assert.True(wizard.IsLastStep);
        wizard.NextCommand.Execute(null);

        // A new AppSettingsService instance reads back what the wizard saved.
        var saved = new AppSettingsService().Get();
        Assert.True(completed);
        Assert.True(saved.HasCompletedOnboarding);
        Assert.True(saved.AutoStartBypassOnLaunch);
        // The last strategy in the list is saved both as the favourite and as the last one used.
        Assert.Equal(wizard.Strategies[^1].Id, saved.FavoriteStrategyId);
        Assert.Equal(wizard.Strategies[^1].Id, saved.LastStrategyId);
    }
}
