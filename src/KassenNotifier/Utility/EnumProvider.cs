/*
 * Maps enum values to display text by reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Evreren.KassenNotifier.Utility;

public static class EnumProvider
{
    /// <summary>
    /// [Description] の文字列。ないときは名前
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        var name = value.ToString();
        // Undefined or combined values match no field, so the ToString text is returned.
        return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }
}
