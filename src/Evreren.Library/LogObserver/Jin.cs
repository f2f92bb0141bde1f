namespace Evreren.Library.LogObserver;

/// <summary>
/// 陣を持つ側・突撃した側。Attacker はログの持ち主の側（味方）、Defenseer は敵
/// </summary>
public enum Jin
{
    Attacker,
    Defenseer,
}
