/*
 * Builds the main window in code at startup, sizes it to its content and gives MainView a fresh
 * MainViewModel as its data context.
 */
using System.Windows;
using Evreren.KassenNotifier.View;
using Evreren.KassenNotifier.ViewModel;

namespace Evreren.KassenNotifier;

/// <summary>
/// App.xaml の相互作用ロジック
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        new Window
        {
            Title = "KassenNotifier",
            SizeToContent = SizeToContent.WidthAndHeight,
            Content = new MainView { DataContext = new MainViewModel() },
        }.Show();
    }
}
