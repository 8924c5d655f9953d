/*
 * Runs a fixed, nine-step guided tour of the shell, persisting whether it has been finished
 * through the settings service. TryStart opens it at step 0 unless the saved flag says it is done.
 * The Next, Back and Skip commands then move StepIndex or end the tour. Each index change calls
 * ApplyStep, which navigates to the step's section and raises HighlightSectionRequested. The
 * text-bound properties are then re-announced. Completing or skipping saves the flag, deactivates
 * the tour and clears the highlight.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Infrastructure.Navigation;
using Detour.Services.App;

namespace Detour.ViewModels.Shell;

/// <summary>
/// Step-by-step tour that walks new users through the main shell sections.
/// </summary>
public sealed partial class AppTourViewModel : ObservableObject
{
    /// <summary>
    /// Must equal the number of StepSections entries and the title and description switch arms, so
    /// valid steps are 0 through 8.
    /// </summary>
    public const int TotalSteps = 9;

    /// <summary>
    /// Indexed by step number, with the welcome and finish steps mapped to null so they navigate
    /// nowhere and request no highlight.
    /// </summary>
    private static readonly string?[] StepSections =
    {
        null, // welcome
        "home",
        "fixes",
        "autopick",
        "telegram",
        "diagnostics",
        "logs",
        "settings",
        null // finish
    };

    private readonly INavigationCoordinator _navigationCoordinator;
    private readonly IAppSettingsService _settingsService;
    private readonly ILocalizationService _localizationService;

    public AppTourViewModel(
        INavigationCoordinator navigationCoordinator,
        IAppSettingsService settingsService,
        ILocalizationService localizationService)
    {
        _navigationCoordinator = navigationCoordinator;
        _settingsService = settingsService;
        _localizationService = localizationService;

        // The step texts are read from AppCopy on every get, so re-raising their change
        // notifications is enough to show the new language.
        _localizationService.LanguageChanged += (_, _) => NotifyStepTextChanged();
    }

    /// <summary>
    /// Raised after every step with that step's section key, or with null for a step without a
    /// section and when the tour ends, so listeners can clear the highlight.
    /// </summary>
    public event Action<string?>? HighlightSectionRequested;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private int _stepIndex;

    public string StepTitle => GetStepTitle(StepIndex);

    public string StepDescription => GetStepDescription(StepIndex);

    /// <summary>
    /// Shows a one-based position, so StepIndex 0 yields the format filled with 1 and 9.
    /// </summary>
    public string ProgressText => string.Format(AppCopy.Tour.ProgressFormat, StepIndex + 1, TotalSteps);

    public bool CanGoBack => StepIndex > 0;

    /// <summary>
    /// True at index 8, where Next finishes the tour instead of advancing.
    /// </summary>
    public bool IsLastStep => StepIndex >= TotalSteps - 1;

    public string NextButtonLabel => IsLastStep ? AppCopy.Tour.Finish : AppCopy.Tour.Next;

    public void TryStart()
    {
        if (_settingsService.Get().HasCompletedAppTour)
        {
            return;
        }

        // If StepIndex is already 0, no change notification fires, so ApplyStep is called directly
        // to navigate and highlight.
        StepIndex = 0;
        IsActive = true;
        ApplyStep();
    }

    public void Restart()
    {
        // Clears the saved flag first because TryStart returns early while it is set.
        _settingsService.Update(settings => settings.HasCompletedAppTour = false);
        TryStart();
    }

    [RelayCommand]
    private void Next()
    {
        if (IsLastStep)
        {
            Complete();
            return;
        }

        // The change handler performs navigation and text updates for the new step.
        StepIndex++;
    }

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back()
    {
        StepIndex--;
    }

    [RelayCommand]
    private void Skip()
    {
        Complete();
    }

    partial void OnStepIndexChanged(int value)
    {
        // Navigation comes before the text notifications so the highlighted section is already
        // shown when the new description appears.
        ApplyStep();
        NotifyStepTextChanged();
    }

    private void ApplyStep()
    {
        // Out-of-range indexes are treated like the null welcome and finish entries instead of
        // throwing.
        var section = StepIndex >= 0 && StepIndex < StepSections.Length
            ? StepSections[StepIndex]
            : null;

        if (!string.IsNullOrWhiteSpace(section))
        {
            _navigationCoordinator.NavigateTo(section!);
        }

        HighlightSectionRequested?.Invoke(section);
    }

    private void Complete()
    {
        // StepIndex is left unchanged here, and the next TryStart resets it to 0.
        _settingsService.Update(settings => settings.HasCompletedAppTour = true);
        IsActive = false;
        HighlightSectionRequested?.Invoke(null);
    }

    /// <summary>
    /// The default arm covers the finish step (8) and any out-of-range index.
    /// </summary>
    private static string GetStepTitle(int step) => step switch
    {
        0 => AppCopy.Tour.StepWelcomeTitle,
        1 => AppCopy.Tour.StepHomeTitle,
        2 => AppCopy.Tour.StepBypassTitle,
        3 => AppCopy.Tour.StepAutoPickTitle,
        4 => AppCopy.Tour.StepTelegramTitle,
        5 => AppCopy.Tour.StepDiagnosticsTitle,
        6 => AppCopy.Tour.StepLogsTitle,
        7 => AppCopy.Tour.StepSettingsTitle,
        _ => AppCopy.Tour.StepFinishTitle
    };

    private static string GetStepDescription(int step) => step switch
    {
        0 => AppCopy.Tour.StepWelcomeDescription,
        1 => AppCopy.Tour.StepHomeDescription,
        2 => AppCopy.Tour.StepBypassDescription,
        3 => AppCopy.Tour.StepAutoPickDescription,
        4 => AppCopy.Tour.StepTelegramDescription,
        5 => AppCopy.Tour.StepDiagnosticsDescription,
        6 => AppCopy.Tour.StepLogsDescription,
        7 => AppCopy.Tour.StepSettingsDescription,
        _ => AppCopy.Tour.StepFinishDescription
    };

    private void NotifyStepTextChanged()
    {
        OnPropertyChanged(nameof(StepTitle));
        OnPropertyChanged(nameof(StepDescription));
        OnPropertyChanged(nameof(ProgressText));
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(IsLastStep));
        OnPropertyChanged(nameof(NextButtonLabel));
        // Back's CanExecute depends on StepIndex, so the command must be told to re-query it or
        // the button stays in its old state.
        BackCommand.NotifyCanExecuteChanged();
    }
}
