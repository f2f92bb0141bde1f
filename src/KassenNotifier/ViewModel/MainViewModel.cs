/*
 * Chooses which page view model MainPage shows. It starts with a loading page. When loading
 * reports, it shows either nation selection or a Jintori page built from the saved config.
 * Choosing a nation builds a new Jintori page. That page's menu reopens selection with cancel
 * allowed, and cancel returns to the last Jintori page, kept in jinVM.
 */
using Reactive.Bindings;
using Evreren.KassenNotifier.Type;
using Evreren.KassenNotifier.View.Page;
using Evreren.KassenNotifier.ViewModel.Page;
using Evreren.Library.Config;
using Evreren.Library.Type;
using System.Reactive.Linq;

namespace Evreren.KassenNotifier.ViewModel;

public class MainViewModel
{
    public ReactiveProperty<object> MainPage { get; }

    private JintoriViewModel jinVM;

    public MainViewModel()
    {
        var loadingVM = new LoadingViewModel();
        this.MainPage = new ReactiveProperty<object>(loadingVM, ReactivePropertyMode.Default);
        // Take(1) makes only the first load result switch the page.
        loadingVM.Loaded.Take(1).Subscribe(reset =>
        {
            if (reset)
            {
                // Cancel is turned off here because no Jintori page exists yet for cancel to
                // return to.
                this.MainPage.Value = this.CreateSelectNationViewModel(false);
            }
            else
            {
                var config = ConfigBase<KassenNotifierConfig>.Get();
                this.MainPage.Value = this.CreateJintoriViewModel(config.FieldName, config.Attacker, config.Defenseer, config.IsAttacker);
            }
        });     
    }

    private SelectNationViewModel CreateSelectNationViewModel(bool canCancel)
    {
        var selectVM = new SelectNationViewModel(canCancel);
        selectVM.OnSelected.Subscribe((e) =>
        {
            this.MainPage.Value = this.CreateJintoriViewModel(e.BttleField.FieldName, e.BttleField.Attacker, e.BttleField.Defenseer, e.IsAttacker);
        });
        selectVM.CancelCommand.Subscribe(_ =>
        {
            this.MainPage.Value = this.jinVM;
        });
        return selectVM;
    }

    private JintoriViewModel CreateJintoriViewModel(string fieldName, Nation attacker, Nation defenseer, bool isAttacker)
    {
        // A field name ending in "城合戦" makes isGround false; any other name makes it true.
        var isGround = !fieldName.EndsWith("城合戦");
        this.jinVM = new JintoriViewModel(fieldName, attacker, defenseer, isAttacker, isGround);
        this.jinVM.OpenMenu.Subscribe(_ =>
        {
            this.MainPage.Value = this.CreateSelectNationViewModel(true);
        });
        return this.jinVM;
    }
}
