using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace ElviLor.Enc.Presentation.Example;

/// <summary>
/// Hands the app's services to the library, then opens the window.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var services = new ServiceCollection()
            .AddSingleton<IDispatcherService>(new DispatcherService(Dispatcher))
            .BuildServiceProvider();
        ContainerProvider.Initialize(services);

        MainWindow = new MainWindow();
        MainWindow.Show();
    }
}
