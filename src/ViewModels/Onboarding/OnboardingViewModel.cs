/*
 * Drives a three-step first-run wizard whose step index picks the title and description shown.
 * Next advances until the last step, where it instead saves the chosen strategy and the auto-start
 * flag to settings and raises Completed. Back steps down and is enabled only above step zero.
 * Reset reloads the auto-start flag and the favourite strategy from settings and starts again at
 * step zero. The computed properties have no backing fields, so each step change raises
 * notifications for them by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;

namespace Detour.ViewModels.Onboarding;

public sealed partial class OnboardingViewModel : ObservableObject
{
    public const int TotalSteps = 3;

    private readonly IAppSettingsService _settingsService;

    public OnboardingViewModel(
        IAppSettingsService settingsService,
        IZapretStrategyService strategyService)
    {
        _settingsService = settingsService;
        Strategies = strategyService.GetStrategies();
        // Starts on the first strategy, or null if the list is empty; Reset may replace this with
        // the saved favourite.
        SelectedStrategy = Strategies.FirstOrDefault();
    }

    public IReadOnlyList<BypassStrategy> Strategies { get; }

    [ObservableProperty]
    private int _stepIndex;

    [ObservableProperty]
    private BypassStrategy? _selectedStrategy;

    [ObservableProperty]
    private bool _autoStartBypass;

    /// <summary>
    /// Any index above 1 shows the finish text, so an out-of-range value does not throw.
    /// </summary>
    public string StepTitle =>
        StepIndex switch
        {
            0 => AppCopy.Onboarding.WelcomeTitle,
            1 => AppCopy.Onboarding.StrategyTitle,
            _ => AppCopy.Onboarding.FinishTitle
        };

    public string StepDescription =>
        StepIndex switch
        {
            0 => AppCopy.Onboarding.WelcomeDescription,
            1 => AppCopy.Onboarding.StrategyDescription,
            _ => AppCopy.Onboarding.FinishDescription
        };

    public string StrategyResolvedText =>
        SelectedStrategy is null
            ? string.Empty
            : string.Format(AppCopy.Onboarding.StrategyResolved, SelectedStrategy.DisplayName);

    public bool CanGoBack => StepIndex > 0;

    /// <summary>
    /// With TotalSteps at 3, this is true from index 2 on.
    /// </summary>
    public bool IsLastStep => StepIndex >= TotalSteps - 1;

    [RelayCommand]
    private void Next()
    {
        if (IsLastStep)
        {
            Complete();
            return;
        }

        StepIndex++;
        NotifyStepChanged();
    }

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back()
    {
        if (StepIndex == 0)
        {
            return;
        }

        StepIndex--;
        NotifyStepChanged();
    }

    public event EventHandler? Completed;

    public void Reset()
    {
        var settings = _settingsService.Get();
        AutoStartBypass = settings.AutoStartBypassOnLaunch;
        StepIndex = 0;

        var favoriteId = settings.FavoriteStrategyId;
        // A blank favourite id matches nothing; otherwise ids match ignoring case, and the first
        // strategy is used when none matches.
        SelectedStrategy = Strategies.FirstOrDefault(s =>
            !string.IsNullOrWhiteSpace(favoriteId) &&
            s.Id.Equals(favoriteId, StringComparison.OrdinalIgnoreCase))
            ?? Strategies.FirstOrDefault();

        // Needed even with the StepIndex change hook: if the index was already 0, the setter
        // raises nothing, yet the selected strategy or flag may have changed.
        NotifyStepChanged();
    }

    private void Complete()
    {
        _settingsService.Update(settings =>
        {
            settings.HasCompletedOnboarding = true;
            settings.AutoStartBypassOnLaunch = AutoStartBypass;
            // With no strategy selected, the stored favourite and last strategy ids stay as they
            // were.
            if (SelectedStrategy is not null)
            {
                settings.FavoriteStrategyId = SelectedStrategy.Id;
                settings.LastStrategyId = SelectedStrategy.Id;
            }
        });

        Completed?.Invoke(this, EventArgs.Empty);
    }

    partial void OnStepIndexChanged(int value) => NotifyStepChanged();

    partial void OnSelectedStrategyChanged(BypassStrategy? value) =>
        OnPropertyChanged(nameof(StrategyResolvedText));

    private void NotifyStepChanged()
    {
        OnPropertyChanged(nameof(StepTitle));
        OnPropertyChanged(nameof(StepDescription));
        OnPropertyChanged(nameof(StrategyResolvedText));
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(IsLastStep));
        // Back's CanExecute reads CanGoBack, so the command must be told to query it again after
        // each step change.
        BackCommand.NotifyCanExecuteChanged();
    }
}
