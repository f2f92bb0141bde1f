/*
 * Holds the state of one countdown: a click toggles it between closed, with a target time 50
 * minutes ahead, and open, with no target. The up and down commands move the target by one minute,
 * and Reflesh writes the time left into CountDown as mm:ss, or as --:-- when there is no target.
 */
using Reactive.Bindings;
using System;

namespace Evreren.KassenNotifier.View.Control;

public class KonidaViewModel
{
    public ReactiveProperty<bool> IsAttacker { get; } = new(true, ReactivePropertyMode.Default);

    public ReactiveProperty<bool> IsClose { get; } = new();

    public ReactiveProperty<DateTime?> NextTime { get; } = new();

    public ReactiveCommand ClickKonidaCommand { get; } = new ReactiveCommand();
    public ReactiveCommand<string> CountDownShiftCommand { get; } = new ReactiveCommand<string>();

    public ReactiveProperty<string> CountDown { get; } = new("--:--", ReactivePropertyMode.Default);

    public KonidaViewModel()
    {
        this.ClickKonidaCommand.Subscribe(() => this.ClickKonida());            
        this.CountDownShiftCommand.Subscribe(v => this.CountDownShift(v));
    }

    private void ClickKonida()
    {

        if (this.IsClose.Value)
        {
            this.IsClose.Value = false;
            this.NextTime.Value = null;
        }
        else
        {
            this.IsClose.Value = true;
            this.NextTime.Value = DateTime.Now.AddMinutes(50);
        }
    }

    private void CountDownShift(string item)
    {
        if(this.NextTime.Value == null)
        {
            return;
        }

        if(item == "up")
        {
            // Minutes is only the minute part of the time left, so with 59:xx left, one more
            // minute would reach an hour; instead the target goes back to 50 minutes from now.
            if((this.NextTime.Value.Value - DateTime.Now).Minutes == 59)
            {
                this.NextTime.Value = DateTime.Now.AddMinutes(50);
            }
            else
            {
                this.NextTime.Value = this.NextTime.Value.Value.Add(TimeSpan.FromMinutes(1));
            }
        }
        else
        {
            // A minute part of 0 means less than a minute is left. A target exists only while
            // IsClose is true, so ClickKonida here opens the state and clears the target.
            if ((this.NextTime.Value.Value - DateTime.Now).Minutes == 0)
            {
                this.ClickKonida();
            }
            else
            {
                this.NextTime.Value = this.NextTime.Value.Value.Add(TimeSpan.FromMinutes(-1));
            }                        
        }

        // Updates CountDown at once so the shifted target shows without waiting for another
        // Reflesh call.
        this.Reflesh();
    }

    public void Reflesh()
    {
        if(this.NextTime.Value == null)
        {
            this.CountDown.Value = "--:--";
        }
        else
        {
            var t = this.NextTime.Value.Value - DateTime.Now;

            // For example, a target of 12:50:00 at 12:00:30 leaves 49:30, shown as "49:30".
            this.CountDown.Value = t.ToString(@"mm\:ss");
        }
    }
}
