using System;
using System.IO;
using System.Windows;
using IxveLor.Client;
using IxveLor.Client.Config;
using IxveLor.Common.Helpers;
using IxveLor.Logic;
using IxveLor.ViewModels;
using IxveLor.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace IxveLor
{
    /// <summary>
    /// The program's start: settings, logging, start-up housekeeping, the services and views, then
    /// the sign-in window.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The app's folder under the user's temp folder; holds the log and the browser profile.
        /// </summary>
        public static string UserTempFolder { get; } = Path.Combine(Path.GetTempPath(), "IxveLor");

        public static IServiceProvider ServiceProvider { get; private set; }

        [STAThread]
        public static void Main()
        {
            Directory.CreateDirectory(UserTempFolder);
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(UserTempFolder, "notify-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            var logCleanup = LegacyLogCleanup.DeleteLegacyLogs(UserTempFolder);
            Log.Information("Legacy logs: {Deleted} deleted, {Failed} failed", logCleanup.Deleted, logCleanup.Failed);
            var credentialPurge = LegacyCredentialPurge.PurgeLegacyCredentials(new IsolatedStorageCredentialStore());
            Log.Information("Legacy credentials purged: {Purged} {ErrorType}", credentialPurge.Purged, credentialPurge.ErrorType);

            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            var services = new ServiceCollection();
            services.Configure<ApiSettings>(configuration.GetSection(nameof(ApiSettings)));
            services.Configure<ApplicationSettings>(configuration.GetSection(nameof(ApplicationSettings)));
            services.AddSingleton<ApiClient>();
            services.AddSingleton<AppManager>();
            services.AddSingleton<EmergencyChecker>();
            services.AddSingleton(UserPreferencesStore.CreateDefault());
            services.AddSingleton<SettingsManager>();

            AddView<LoginView, LoginViewModel>(services);
            AddView<VerificationCodeView, VerificationCodeViewModel>(services);
            AddView<MainView, MainViewModel>(services);
            AddView<ContactUsView, ContactUsViewModel>(services);
            AddView<SettingsView, SettingsViewModel>(services);
            AddView<ConfirmDialogView, ConfirmDialogViewModel>(services);
            // The one alert window is reused for the whole run; it only ever hides.
            services.AddSingleton<EmergencyNotificationViewModel>();
            services.AddSingleton(provider => new EmergencyNotificationView
            {
                DataContext = provider.GetRequiredService<EmergencyNotificationViewModel>()
            });

            ServiceProvider = services.BuildServiceProvider();

            // Windows close and hide as sign-in, sign-out and minimizing go; only the sign-in window
            // and the exit prompt end the app.
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            application.Startup += (sender, e) => ServiceProvider.GetRequiredService<LoginView>().Show();
            application.Run();

            Log.CloseAndFlush();
        }

        /// <summary>
        /// Registers a window that gets a new view model as its DataContext each time it is made.
        /// </summary>
        private static void AddView<TView, TViewModel>(IServiceCollection services)
            where TView : FrameworkElement, new()
            where TViewModel : class
        {
            services.AddTransient<TViewModel>();
            services.AddTransient(provider => new TView { DataContext = provider.GetRequiredService<TViewModel>() });
        }
    }
}
