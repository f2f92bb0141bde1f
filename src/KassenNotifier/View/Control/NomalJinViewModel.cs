/*
 * Models one position that switches between the attacker and defender side and can carry a
 * five-minute countdown. Seiryoku follows IsAttacker, so flipping the side changes which Nation is
 * reported. ClickJinCommand cycles through the states. Reflesh updates PopupTime and handles
 * expiry, and GetPasteLetter builds a short text from the side and the remaining time.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Reactive.Bindings;
using Evreren.KassenNotifier.Utility;
using Evreren.Library.Type;

namespace Evreren.KassenNotifier.View.Control;

public class NomalJinViewModel
{
    public ReadOnlyReactiveProperty<Nation> Seiryoku { get; }
    public ReactiveProperty<bool> IsAttacker { get; } = new(true, ReactivePropertyMode.Default);

    public ReactiveProperty<DateTime?> NextTime { get; } = new();

    public ReactiveProperty<string> PopupTime { get; } = new(string.Empty, ReactivePropertyMode.Default);

    public ReactiveCommand ClickJinCommand { get; } = new ReactiveCommand();

    public NomalJinViewModel(bool isAttacker, Nation attacker, Nation defender)
    {
        this.IsAttacker.Value = isAttacker;            

        this.Seiryoku = this.IsAttacker
            .Select(v => v ? attacker : defender)
            .ToReadOnlyReactiveProperty();

        // Skip(1) ignores the value replayed on subscription, so only later flips start a new
        // five-minute timer.
        this.IsAttacker.Skip(1).Subscribe(_ => this.IsAttackerChanged());
        // Any change to NextTime, including to null, updates PopupTime at once.
        this.NextTime.Subscribe(_ => this.Reflesh());
        this.ClickJinCommand.Subscribe(() => this.ClickJin());
    }

    public void Reflesh()
    {
        if(this.NextTime.Value != null)
        {
            if (this.NextTime.Value < DateTime.Now)
            {
                // NextTime is non-null here on either side, so ClickJin only clears the timer.
                this.ClickJin();
            }
            else
            {
                this.PopupTime.Value = (this.NextTime.Value.Value - DateTime.Now).ToString(@"mm\:ss");
            }

        }
        else
        {
            this.PopupTime.Value = "";
        }        

    }

    public string GetPasteLetter()
    {
        var strSeiryoku = EnumProvider.GetDescription(this.Seiryoku.Value);
        if(this.NextTime.Value != null)
        {
            // Uses m:ss, so 65 seconds left gives "1:05" here, while PopupTime shows "01:05".
            var strTime = (this.NextTime.Value.Value - DateTime.Now).ToString(@"m\:ss");
            return $"＄{strSeiryoku}{strTime}";
        }
        else
        {
            return $"＄{strSeiryoku}----";
        }
    }

    private void IsAttackerChanged()
    {
        this.NextTime.Value = DateTime.Now.AddMinutes(5);
        this.Reflesh();
    }

    /// <summary>
    /// A running timer is cancelled. With no timer, the side flips, and the flip fires
    /// IsAttackerChanged, which already sets a five-minute NextTime before the next line sets it
    /// again.
    /// </summary>
    private void ClickJin()
    {
        if(this.IsAttacker.Value && this.NextTime.Value != null)
        {
            this.NextTime.Value = null;
        }
        else if(this.IsAttacker.Value && this.NextTime.Value == null)
        {
            this.IsAttacker.Value = false;
            this.NextTime.Value = DateTime.Now.AddMinutes(5);
        }
        else if(!this.IsAttacker.Value && this.NextTime.Value != null)
        {
            this.NextTime.Value = null;
        }
        else
        {
            this.IsAttacker.Value = true;
            this.NextTime.Value = DateTime.Now.AddMinutes(5);
        }
    }
}
