/*
 * Checks how the page view models hand a chosen battle onward and when their commands are enabled.
 */
using Evreren.KassenNotifier.Type;
using Evreren.KassenNotifier.ViewModel.Page;
using Evreren.Library.Type;

namespace KassenNotifier.Tests;

public class PageViewModelTests
{
    [Fact]
    public void SelectedBattleIsHandedOnAndOpenedAtTheNextStart()
    {
        var select = new SelectNationViewModel(false);
        (BttleField BttleField, bool IsAttacker)? selected = null;
        select.OnSelected.Subscribe(e => selected = e);
        select.FieldName.Value = "長篠合戦";
        select.Attacker.Value = Nation.Takeda;
        select.Defenseer.Value = Nation.Oda;
        select.IsAttacker.Value = false;
        select.SelectCommand.Execute();

        Assert.Equal((new BttleField("長篠合戦", Nation.Takeda, Nation.Oda), false), selected);
        // A new LoadingViewModel is expected to raise Loaded with false right when it is
        // subscribed. That happens after the selection above.
        bool? reset = null;
        new LoadingViewModel().Loaded.Subscribe(v => reset = v);
        Assert.False(reset);
    }

    [Fact]
    public void SelectNeedsANameAndCancelNeedsPermission()
    {
        var select = new SelectNationViewModel(false);
        Assert.False(select.SelectCommand.CanExecute());
        select.FieldName.Value = "長篠合戦";
        Assert.True(select.SelectCommand.CanExecute());
        // A model built with false cannot cancel. Passing true enables Cancel.
        Assert.False(select.CancelCommand.CanExecute());
        Assert.True(new SelectNationViewModel(true).CancelCommand.CanExecute());
    }
}
