/// <summary>
/// Holds eighteen internal static maps from string to int. None has an initializer here, so each
/// stays null until some code assigns it, and any lookup on one before then throws a
/// NullReferenceException.
/// </summary>
internal class IdTables
{
    internal static System.Collections.Generic.Dictionary<string, int> NameIdMap1;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap2;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap3;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap4;
/// <summary>
/// Three of the maps have descriptive names: this one, IndicatorDrawCases and SupportedTypeCases.
/// The rest are numbered by position.
/// </summary>
internal static System.Collections.Generic.Dictionary<string, int> SettingsDialogTypeCases;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap6;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap7;
internal static System.Collections.Generic.Dictionary<string, int> IndicatorDrawCases;
internal static System.Collections.Generic.Dictionary<string, int> SupportedTypeCases;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap10;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap11;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap12;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap13;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap14;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap15;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap16;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap17;
internal static System.Collections.Generic.Dictionary<string, int> NameIdMap18;
}
