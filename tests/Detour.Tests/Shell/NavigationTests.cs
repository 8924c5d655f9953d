using System.Runtime.CompilerServices;
using Detour.Core.Localization;
using Detour.Infrastructure.Navigation;
using Detour.Models.App;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.ViewModels;
using Detour.ViewModels.AutoPick;
using Detour.ViewModels.Home;
using Detour.ViewModels.Shell;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Shell;

/// <summary>
/// Navigation as MainViewModel, NavigationCoordinator and NavigationService join it. Building a
/// page view model needs the whole container, so the provider hands out one bare instance per
/// page type; the services MainViewModel only reads or subscribes to answer with empty values.
/// </summary>
public sealed class NavigationTests
{
    private readonly MainViewModel _main;

    public NavigationTests()
    {
        var provider = new PageProvider();
        var navigation = new NavigationService(provider);
        var coordinator = new NavigationCoordinator(navigation);
        var settings = InterfaceStub.Create<IAppSettingsService>(_ => new AppSettings());
        var localization = InterfaceStub.Create<ILocalizationService>();
        _main = new MainViewModel(
            navigation,
            coordinator,
            InterfaceStub.Create<IZapretStatusService>(_ => new ZapretRuntimeStatus()),
            InterfaceStub.Create<IWinwsProcessService>(),
            InterfaceStub.Create<IAppStatusNotifier>(),
            settings,
            provider,
            localization,
            InterfaceStub.Create<ILicenseAdminService>(),
            (ToastHostViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ToastHostViewModel)),
            new AppTourViewModel(coordinator, settings, localization));
        _main.InitializeNavigation();
    }

    [Fact]
    public void UnknownSectionFallsBackToHomeWithHomeTitles()
    {
        _main.NavigateTo("fixes");
        _main.NavigateTo("no-such-page");

        Assert.IsType<HomeViewModel>(_main.CurrentViewModel);
        Assert.Equal(AppCopy.Pages.HomeTitle, _main.PageTitle);
        Assert.Equal(AppCopy.Pages.HomeSubtitle, _main.PageSubtitle);
        Assert.True(_main.NavigationItems.Single(item => item.Id == "home").IsSelected);
    }

    [Fact]
    public void SpeedTestOpensAutoPick()
    {
        _main.NavigateTo("speedtest");

        Assert.IsType<AutoPickViewModel>(_main.CurrentViewModel);
        Assert.Equal(AppCopy.Pages.AutoPickTitle, _main.PageTitle);
        Assert.True(_main.NavigationItems.Single(item => item.Id == "autopick").IsSelected);
    }

    [Fact]
    public void SlideDirectionFollowsSidebarOrder()
    {
        // From home: logs is below, fixes above it, settings last, stability counts as home, and
        // staying on a page keeps the last direction.
        var directions = new[] { "logs", "fixes", "settings", "stability", "stability" }
            .Select(section =>
            {
                _main.NavigateTo(section);
                return _main.PageSlideDirection;
            })
            .ToArray();

        Assert.Equal([1, -1, 1, -1, -1], directions);
    }

    private sealed class PageProvider : IServiceProvider
    {
        private readonly Dictionary<Type, object> _pages = [];

        public object GetService(Type serviceType) =>
            _pages.TryGetValue(serviceType, out var page)
                ? page
                : _pages[serviceType] = RuntimeHelpers.GetUninitializedObject(serviceType);
    }
}
