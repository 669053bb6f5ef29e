namespace sTorrent.Core;

/// <summary>The program's short name for <see cref="Translation"/>: every call is handed on to it.</summary>
public static class Tr
{
    public static string T(string text) => Translation.Translate(text);

    public static string F(string format, params object[] args) => Translation.Format(format, args);

    public static void Load(string language) => Translation.Load(language);

    public static string Resolve(string setting) => Translation.Resolve(setting);

    public static IReadOnlyList<LanguageInfo> Available() => Translation.Available();
}
