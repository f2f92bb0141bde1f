/*
 * Tracks an optional deadline and exposes, for binding, a remaining-time text and a delete-button
 * visibility. Setting DisapearedTime to null, through the command or on expiry, empties the text
 * and hides the button, while any non-null value shows the button. The text is only filled in by
 * Reflesh, so after a new time is set it stays empty until Reflesh runs.
 */
using Reactive.Bindings;
using System;
using System.Windows;

namespace Evreren.KassenNotifier.View.Control;

public class FlagCountViewModel
{
    public ReactiveProperty<DateTime?> DisapearedTime { get; } = new();
    public ReactiveProperty<string> DisapearedTimeText { get; } = new(string.Empty, ReactivePropertyMode.Default);

    public ReactiveProperty<Visibility> DeleteButtonVisibility { get; } = new(Visibility.Collapsed, ReactivePropertyMode.Default);

    public ReactiveCommand DeleteTimeCommand { get; } = new ReactiveCommand();
    public FlagCountViewModel()
    {
        this.DeleteTimeCommand.Subscribe(() => this.DisapearedTime.Value = null);
        this.DisapearedTime.Subscribe(value =>
        {
            if (value == null)
            {
                this.DisapearedTimeText.Value = string.Empty;
                this.DeleteButtonVisibility.Value = Visibility.Collapsed;
            }
            else
            {
                this.DeleteButtonVisibility.Value = Visibility.Visible;
            }
        });
    }

    public void Reflesh()
    {
        if (this.DisapearedTime.Value != null)
        {
            // A passed deadline is cleared, and through the subscription that empties the text and
            // hides the button.
            if (this.DisapearedTime.Value < DateTime.Now)
            {
                this.DisapearedTime.Value = null;
            }
            else
            {
                // Shows only the minutes and seconds parts: 90 seconds left gives "01:30", and any
                // hours part of a longer span is dropped.
                this.DisapearedTimeText.Value = (this.DisapearedTime.Value.Value - DateTime.Now).ToString(@"mm\:ss");
            }
        }
    }


}
