/*
 * Code-behind for a WPF user control that registers three dependency properties, so a parent can
 * bind an address string, the IsAttacker flag and a click command onto it. The CLR properties only
 * wrap GetValue and SetValue. Bindings, styles and code therefore all read and write the same
 * registered values, and there is no separate backing field.
 */
using Evreren.KassenNotifier;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evreren.KassenNotifier.View.Control;

/// <summary>
/// NomalJinView.xaml の相互作用ロジック
/// </summary>
public partial class NomalJinView : UserControl
{

    /// <summary>
    /// Defaults to an empty string, not null, when nothing is bound.
    /// </summary>
    public static readonly DependencyProperty JinAddressProperty =
        DependencyProperty.Register(nameof(JinAddress), typeof(string), typeof(NomalJinView), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Defaults to false until a value is bound or set.
    /// </summary>
    public static readonly DependencyProperty IsAttackerProperty =
        DependencyProperty.Register(nameof(IsAttacker), typeof(bool), typeof(NomalJinView), new PropertyMetadata(false));

    /// <summary>
    /// Defaults to null, so the control has no command until one is bound.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty =
        DependencyProperty.Register(nameof(ClickCommand), typeof(ICommand), typeof(NomalJinView), new PropertyMetadata(null));

    public string JinAddress
    {
        get { return (string)GetValue(JinAddressProperty); }
        set { SetValue(JinAddressProperty, value); }
    }

    public bool IsAttacker
    {
        get { return (bool)GetValue(IsAttackerProperty); }
        set { SetValue(IsAttackerProperty, value); }
    }

    public ICommand ClickCommand
    {
        get { return (ICommand)GetValue(ClickCommandProperty); }
        set { SetValue(ClickCommandProperty, value); }
    }
    public NomalJinView()
    {
        InitializeComponent();
    }
}
