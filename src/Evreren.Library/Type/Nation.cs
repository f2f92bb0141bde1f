/*
 * Lists the selectable factions. GetDescription turns each value into its chat label, and the
 * nation picker offers them in this order.
 */
using System.ComponentModel;

namespace Evreren.Library.Type;

/// <summary>
/// 信長の野望 Online の勢力。Description はチャットで使う略称
/// </summary>
public enum Nation
{
    /// <summary>
    /// System.Text.Json saves enums as numbers by default, so changing this order changes what
    /// saved config files mean.
    /// </summary>
    [Description("武田")]
    Takeda,
    [Description("上杉")]
    Uesugi,
    [Description("織田")]
    Oda,
    [Description("北条")]
    Hojo,
    [Description("徳川")]
    Tokugawa,
    [Description("今川")]
    Imagawa,
    [Description("斎藤")]
    Saito,
    [Description("浅井")]
    Azai,
    [Description("足利")]
    Ashikaga,
    [Description("三好")]
    Miyoshi,
    [Description("本願寺")]
    Honganji,
    [Description("雑賀")]
    Saika,
    [Description("伊賀")]
    Iga,
    [Description("甲賀")]
    Koga,
    [Description("毛利")]
    Mori,
    [Description("長宗我部")]
    Chosokabe,
    [Description("島津")]
    Shimazu,
    [Description("大友")]
    Otomo,
    [Description("伊達")]
    Date,
}
