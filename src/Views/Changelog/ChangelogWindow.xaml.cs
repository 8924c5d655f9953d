/*
 * Hosts a new ChangelogView inside the window's ContentHost and builds its ChangelogViewModel from
 * the service provider, passing in the localization service and the window itself.
 */
using System;
using System.Windows;
using Detour.ViewModels.Changelog;
using Microsoft.Extensions.DependencyInjection;

namespace Detour.Views.Changelog;

public partial class ChangelogWindow
{
    public ChangelogWindow()
    {
        InitializeComponent();
        ContentHost.Content = new ChangelogView();
    }

    /// <summary>
    /// Must be called after construction for the view to get a view model; GetRequiredService
    /// throws InvalidOperationException if either service is not registered.
    /// </summary>
    public void Initialize(IServiceProvider services)
    {
        DataContext = new ChangelogViewModel(
            services.GetRequiredService<Services.App.IChangelogService>(),
            services.GetRequiredService<Services.App.ILocalizationService>(),
            this);
    }
}
