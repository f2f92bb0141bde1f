/*
 * Holds one poll's captures: each camp position maps to the side that last took it.
 */
using System;
using System.Collections.Generic;

namespace Evreren.Library.LogObserver;

/// <summary>
/// 陣の制圧。キーは「敵左先」～「味方右後」
/// </summary>
public class JinChangedEventArgs(IReadOnlyDictionary<string, Jin> changes) : EventArgs
{
    public IReadOnlyDictionary<string, Jin> GetChanges() => changes;
}
