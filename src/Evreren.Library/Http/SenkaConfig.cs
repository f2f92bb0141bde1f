/*
 * Stores the results page address in its own JSON file through ConfigBase.
 */
using Evreren.Library.Config;

namespace Evreren.Library.Http;

/// <summary>
/// 戦果ページのアドレス。空のときは取得しない
/// </summary>
public class SenkaConfig : ConfigBase<SenkaConfig>
{
    public string Url { get; set; } = string.Empty;
}
