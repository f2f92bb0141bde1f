/*
 * Chooses the start page. Loaded emits once, immediately on subscription, and is true when the
 * saved config has no field name, so selection must come first.
 */
using System;
using System.Reactive.Linq;
using Evreren.KassenNotifier.Type;
using Evreren.Library.Config;

namespace Evreren.KassenNotifier.ViewModel.Page;

public class LoadingViewModel
{
    /// <summary>
    /// 保存した合戦がないとき true（合戦の選択から）
    /// </summary>
    public IObservable<bool> Loaded { get; }

    public LoadingViewModel()
    {
        var config = ConfigBase<KassenNotifierConfig>.Get();
        this.Loaded = Observable.Return(string.IsNullOrEmpty(config.FieldName));
    }
}
