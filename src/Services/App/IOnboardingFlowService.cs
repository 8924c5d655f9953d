namespace Detour.Services.App;

public interface IOnboardingFlowService
{
    /// <summary>
    /// Shows the first-run setup again as a dialog; true when the user finished it.
    /// </summary>
    bool RunAgain();
}
