/*
 * Backs the field and nation picker. The user edits FieldName, Attacker, Defenseer and IsAttacker,
 * and SelectCommand saves them as the new KassenNotifierConfig before publishing the choice on
 * OnSelected. The defaults are Oda attacking Tokugawa, with the user on the attacking side.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Reactive.Bindings;
using Evreren.KassenNotifier.Type;
using Evreren.Library.Type;

namespace Evreren.KassenNotifier.ViewModel.Page;

public class SelectNationViewModel
{
    public Nation[] Nations { get; } = Enum.GetValues<Nation>();

    public ReactiveProperty<string> FieldName { get; } = new(string.Empty);

    public ReactiveProperty<Nation> Attacker { get; } = new(Nation.Oda);

    public ReactiveProperty<Nation> Defenseer { get; } = new(Nation.Tokugawa);

    public ReactiveProperty<bool> IsAttacker { get; } = new(true);

    public ReactiveCommand SelectCommand { get; }

    public ReactiveCommand CancelCommand { get; }

    public IObservable<(BttleField BttleField, bool IsAttacker)> OnSelected => this._OnSelectedSubject.AsObservable();

    private readonly Subject<(BttleField BttleField, bool IsAttacker)> _OnSelectedSubject = new();

    public SelectNationViewModel(bool canCancel)
    {
        // Select is disabled while the field name is empty or whitespace, so the command does not
        // save the blank name that LoadingViewModel reads as nothing saved.
        this.SelectCommand = this.FieldName.Select(v => !string.IsNullOrWhiteSpace(v)).ToReactiveCommand();
        this.SelectCommand.Subscribe(_ => this.Select());
        // Whether Cancel can run is fixed at construction: the source emits once, and the initial
        // value matches it.
        this.CancelCommand = new ReactiveCommand(Observable.Return(canCancel), canCancel);
    }

    private void Select()
    {
        var config = new KassenNotifierConfig
        {
            FieldName = this.FieldName.Value,
            Attacker = this.Attacker.Value,
            Defenseer = this.Defenseer.Value,
            IsAttacker = this.IsAttacker.Value,
        };
        // Saving before OnNext means subscribers that reload the config already see the new
        // choice.
        config.Save();
        this._OnSelectedSubject.OnNext((new BttleField(config.FieldName, config.Attacker, config.Defenseer), config.IsAttacker));
    }
}
