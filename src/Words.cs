using HarmonyLib;

namespace Requisite
{
    /// Requisite's own lines for the game's localization.
    internal static class Words
    {
        private static System.Action<Localization, string, string> addWord;

        /// The game's private Localization.AddWord, built on first use: a missing
        /// member must read as a null delegate (silence), not an error per call.
        private static System.Action<Localization, string, string> AddWord =>
            addWord ?? (addWord = AccessTools.MethodDelegate<System.Action<Localization, string, string>>(
                AccessTools.Method(typeof(Localization), "AddWord")));

        /// <summary>
        /// Null at start, so the first Ensure adds the words for whatever language is selected.
        /// </summary>
        private static string added;

        /// Adds the words again whenever the selected language differs from the
        /// one they were last added for.
        internal static void Ensure()
        {
            Localization localization = Localization.instance;
            if (localization == null) return;
            string current = localization.GetSelectedLanguage();
            if (current != added) Add(localization, current);
        }

        internal static void Add(Localization localization, string language)
        {
            // Without the game's AddWord nothing is added and the language is not recorded, so
            // later calls try again.
            if (localization == null || AddWord == null) return;
            added = language;
            // Any language other than Russian, compared case-insensitively, gets the English text.
            bool ru = string.Equals(language, "Russian", System.StringComparison.OrdinalIgnoreCase);
            foreach ((string key, string en, string rus) in Texts)
                AddWord(localization, key, ru ? rus : en);
        }

        /// <summary>
        /// The keys must match those Rules.Format asks for. $1 and $2 are filled from its arguments
        /// in order, so Placed 2 and Total 3 read "On the stands: 2/3".
        /// </summary>
        internal static readonly (string key, string en, string rus)[] Texts =
        {
            ("requisite_need",         "Requires:",            "Нужно:"),
            ("requisite_need_any",     "Requires one of:",     "Нужно одно из:"),
            ("requisite_ride",         "To ride:",             "Для езды:"),
            ("requisite_ride_any",     "To ride, one of:",     "Для езды одно из:"),
            ("requisite_have",         "you have $1",          "у вас $1"),
            ("requisite_more",         "... and $1 more",      "... и ещё $1"),
            ("requisite_stands",       "On the stands: $1/$2", "На подставках: $1/$2"),
            ("requisite_tool",         "Requires a tool:",     "Нужен инструмент:"),
            ("requisite_or_better",    "or better",            "или лучше"),
            ("requisite_mined",        "Mined with:",          "Добывается:"),
            ("requisite_yours",        "yours: $1",            "у вас: $1"),
            ("requisite_none",         "you have none",        "у вас нет")
        };
    }
}
