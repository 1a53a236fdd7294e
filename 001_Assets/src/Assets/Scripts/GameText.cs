using System.Collections.Generic;
using UnityEngine;

// The game's words. Each language has Resources/Text/<language>.txt with one `key = value` a line
// (`#` starts a comment, `\n` in a value is a line break). A key missing from the current language
// falls back to English, and one missing there too is shown as it is, so plain words pass through.
public static class GameText
{
    const string Folder = "Text/";

    static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

    static GameText()
    {
        GameLanguage.Changed += tables.Clear;
    }

    public static string Get(string key, params object[] args)
    {
        if (string.IsNullOrEmpty(key))
        {
            return "";
        }
        string line;
        if (!Table(GameLanguage.Current).TryGetValue(key, out line))
        {
            line = English(key);
        }
        if (args == null || args.Length == 0)
        {
            return line;
        }
        try
        {
            return string.Format(line, args);
        }
        catch (System.FormatException)
        {
            // A translation with a broken placeholder still shows its words.
            Debug.LogWarning("GameText: bad placeholder in '" + key + "'");
            return line;
        }
    }

    public static string English(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return "";
        }
        string line;
        return Table(GameLanguage.English).TryGetValue(key, out line) ? line : key;
    }

    public static string SpeciesName(FlowerType type)
    {
        return Get("species." + type);
    }

    static Dictionary<string, string> Table(string language)
    {
        Dictionary<string, string> table;
        if (tables.TryGetValue(language, out table))
        {
            return table;
        }
        table = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>(Folder + language);
        if (asset != null)
        {
            Parse(asset.text, table);
        }
        tables[language] = table;
        return table;
    }

    static void Parse(string text, Dictionary<string, string> table)
    {
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            int equals = line.IndexOf('=');
            if (line.Length == 0 || line[0] == '#' || equals <= 0)
            {
                continue;
            }
            table[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim().Replace("\\n", "\n");
        }
    }
}
