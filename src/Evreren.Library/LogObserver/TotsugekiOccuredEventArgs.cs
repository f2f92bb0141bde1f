/*
 * Holds one poll's charges: each flank maps to the side that charged it most recently.
 */
using System;
using System.Collections.Generic;

namespace Evreren.Library.LogObserver;

/// <summary>
/// 突撃。キーは「敵左」～「味方右」
/// </summary>
public class TotsugekiOccuredEventArgs(IReadOnlyDictionary<string, Jin> changes) : EventArgs
{
    public IReadOnlyDictionary<string, Jin> GetChanges() => changes;
}
