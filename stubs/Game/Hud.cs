// Stand-in for the game's hover text, words and world state: the Hud and its per-frame crosshair
// update, the text viewer, the localization, the global keys and world level, and its string helper.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public TMP_Text m_hoverName;

    private void Awake() { instance = this; }

    // Run each frame: the hover text of what the player looks at, or nothing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCrosshair(Player player, float bowDrawPercentage)
    {
        var go = player != null ? player.GetHoverObject() : null;
        var hoverable = go != null ? go.GetComponentInParent<Hoverable>() : null;
        m_hoverName.text = hoverable != null ? hoverable.GetHoverText() : "";
    }
}

public class TextViewer : MonoBehaviour
{
    public static TextViewer instance;

    private void Awake() { instance = this; }

    public bool IsVisible() => gameObject.activeInHierarchy;
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, string> words = new Dictionary<string, string>();
    private string language = "English";

    public string GetSelectedLanguage() => language;

    // The game loads the language's words anew: what was added before is gone.
    public void SetLanguage(string language)
    {
        this.language = language;
        words.Clear();
    }

    private void AddWord(string key, string value) { words[key] = value; }

    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);

    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = 0; i < words.Length; i++) text = text.Replace("$" + (i + 1), words[i]);
        return text;
    }
}

public enum GlobalKeys { WorldLevelLockedTools }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<GlobalKeys> keys = new HashSet<GlobalKeys>();

    private void Awake() { instance = this; }

    public bool GetGlobalKey(GlobalKeys key) => keys.Contains(key);
    public void SetGlobalKey(GlobalKeys key) { keys.Add(key); }
}

public static class Game
{
    public static int m_worldLevel;
}

public static class Utils
{
    public static bool CustomStartsWith(string text, string start) => text.StartsWith(start, System.StringComparison.Ordinal);
}
