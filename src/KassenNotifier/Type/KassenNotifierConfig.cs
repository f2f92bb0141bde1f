/*
 * Keeps the last chosen field, both nations and the user's side in its own JSON file. An empty
 * FieldName means nothing was saved.
 */
using Evreren.Library.Config;
using Evreren.Library.Type;

namespace Evreren.KassenNotifier.Type;

/// <summary>
/// 最後に選んだ合戦
/// </summary>
public class KassenNotifierConfig : ConfigBase<KassenNotifierConfig>
{
    public string FieldName { get; set; } = string.Empty;

    public Nation Attacker { get; set; }

    public Nation Defenseer { get; set; }

    public bool IsAttacker { get; set; }
}
