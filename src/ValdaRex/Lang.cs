/*
 * Keeps this plugin's BepInEx settings labelled in Chinese or English, and swaps the labels live
 * when the language setting changes. Each setting is a row of Table, found by id, that gives its
 * section, key and description in both languages. Init binds the language entry and reads the
 * current choice. BindEntry then binds each setting under that language's names and carries over a
 * value saved under either name, and Hook subscribes OnLangChanged. On a switch, known entries are
 * renamed through reflection, the entry dictionary is re-keyed, the file is saved, stale orphans
 * are purged and a menu rebuild is queued for RefreshTick.
 */
using System;
using System.Collections;
using System.Reflection;
using BepInEx.Configuration;

namespace ValdaRex;

/// <summary>
/// 中英文配置页切换：两套 section/key 按当前语言绑定，切换时就地改名并刷新配置菜单。
/// </summary>
internal static class Lang
{
    /// <summary>
    /// The language entry's section and key are the same in both languages, so OnLangChanged never
    /// renames it and its value survives every switch.
    /// </summary>
    public const string SecLang = "0.Language";
    public const string KeyLang = "Language";
    public static ConfigFile Cfg;
    public static ConfigEntry<string> LanguageEntry;
    /// <summary>
    /// True only when the language value is exactly "English". BindEntry and PurgeOther read it at
    /// call time to pick names, so it must be set before they run.
    /// </summary>
    public static bool IsEnglish;
    private static Action<string> _out;
    /// <summary>
    /// Time.time at which RefreshTick should rebuild the menu; 0 means no rebuild is pending.
    /// </summary>
    private static float _uiAt;
    private const string SecRescueZh = "1.掉坑救回";
    private const string SecRescueEn = "1. Pit rescue";
    private const string SecDisplayZh = "3.显示与调试";
    private const string SecDisplayEn = "3. Display";

    // 每行：id、中文 section、英文 section、中文名、英文名、中文说明、英文说明
    private static readonly string[][] Table =
    {
        new[] { "en", SecRescueZh, SecRescueEn, "启用掉落救回", "Enable rescue", "值钱物掉出地图时把它捞回来，不让它凭空消失。", "Valuables that fall out of the map are brought back instead of vanishing." },
        new[] { "pity", SecRescueZh, SecRescueEn, "判定掉坑高度", "Pit Y threshold", "世界 Y 低于这个值就算掉出地图。游戏本体在 -50 才销毁，这里留了缓冲。", "World Y below this counts as fallen out of the map. The game itself only destroys things at -50, so there is room to spare." },
        new[] { "safemin", SecRescueZh, SecRescueEn, "安全位置下限", "Safe min Y", "只有高于这个高度才记安全点，防止把坑里的位置当成安全点。", "Only record a safe spot above this height, so a position inside the pit is never taken as safe." },
        new[] { "safemax", SecRescueZh, SecRescueEn, "安全位置上限", "Safe max Y", "高于这个高度不记录，防止飞在天上的位置被当成安全点。", "Nothing above this height is recorded, so a spot up in the air is never taken as safe." },
        new[] { "lift", SecRescueZh, SecRescueEn, "救回抬高", "Rescue lift", "米。救回时在安全位置上再抬这么高，避免卡进地面。", "Meters. Raised this much above the safe spot on rescue, so it does not clip into the floor." },
        new[] { "cooldown", SecRescueZh, SecRescueEn, "同物品冷却", "Same-item cooldown", "秒。同一件东西两次救回之间的最短间隔，防止来回弹。", "Seconds. Shortest gap between two rescues of the same object, so it cannot ping-pong." },
        new[] { "falldepth", SecRescueZh, SecRescueEn, "掉坑判定落差", "Fall depth", "米。比记录的安全点低这么多而且还在往下掉，就算掉坑。调大更容易忽略小落差。", "Meters. This far below the recorded safe spot and still falling counts as fallen. Raise it to ignore small drops." },
        new[] { "bounce", SecRescueZh, SecRescueEn, "弹回水平速度", "Horizontal bounce speed", "米/秒。掉坑后朝安全点方向弹出去的水平速度，填多少就是多少，不再打折。2-60。", "m/s. Horizontal speed fired back toward the safe spot after falling. The number is the speed itself, no scaling. 2-60." },
        new[] { "pushint", SecRescueZh, SecRescueEn, "坑内续推间隔秒", "Re-push interval", "秒。掉坑后每隔这么久再给一次推力，直到它自己爬出来。0.1-2。", "Seconds. Another push is given this often while it is still down there, until it climbs out. 0.1-2." },
        new[] { "pushrise", SecRescueZh, SecRescueEn, "抬升力度倍率", "Rise multiplier", "倍。往上弹的速度按坑深自动算，这里是倍率：1 差不多刚好，2 弹得高一截。0.3-3。", "Multiplier. The upward speed is derived from how deep it fell; this scales it. 1 is about right, 2 throws it clearly higher. 0.3-3." },
        new[] { "native", SecRescueZh, SecRescueEn, "掉坑时闪原生特效", "Native pit effect", "掉坑那一刻点亮和死头一样的绿色烟雾/电弧，落地或被拿起就熄。", "Flashes the game's own green smoke / arc effect on the fall, same as the death head. Goes out on landing or pickup." },
        new[] { "enemyval", SecDisplayZh, SecDisplayEn, "含怪物掉落物", "Include enemy valuables", "怪物掉的值钱物也算。", "Valuables dropped by monsters count too." },
        new[] { "toast", SecDisplayZh, SecDisplayEn, "救回时屏幕提示", "Screen toast", "救回一件东西时屏幕角落显示一行字。", "Show a one-line message in the corner of the screen when something is saved." },
        new[] { "scan", SecDisplayZh, SecDisplayEn, "扫描间隔秒", "Scan interval", "秒。每帧扫很费，0.15 秒一次已经足够。0.05-1。", "Seconds. Scanning every frame is wasteful; once per 0.15s is plenty. 0.05-1." },
        new[] { "dbg", SecDisplayZh, SecDisplayEn, "调试日志", "Debug log", "开 = 往控制台打详细日志，排查用。", "On = verbose logging to the console, for troubleshooting." },
    };

    /// <summary>
    /// Column 0 of every Table row, in Table order.
    /// </summary>
    public static readonly string[] Ids;
    private static FieldInfo _fEntries;

    /// <summary>
    /// Ids is filled from Table in the static constructor, which runs after the static field
    /// initializers, so Table is already built here.
    /// </summary>
    static Lang()
    {
        Ids = new string[Table.Length];
        for (int i = 0; i < Table.Length; i++) Ids[i] = Table[i][0];
    }

    /// <summary>
    /// Picks the English index when en is set, else the Chinese one; for example, Column(true, 1,
    /// 2) is 2, the English section column.
    /// </summary>
    private static int Column(bool en, int zh, int enIx) { return en ? enIx : zh; }

    public static string Sec(string id, bool en) { return Row(id)[Column(en, 1, 2)]; }
    public static string Key(string id, bool en) { return Row(id)[Column(en, 3, 4)]; }
    public static string Desc(string id, bool en) { return Row(id)[Column(en, 5, 6)]; }

    /// <summary>
    /// Linear search. An unknown id falls back to the first row ("en"), so a misspelt id quietly
    /// yields the rescue switch's labels instead of failing.
    /// </summary>
    private static string[] Row(string id)
    {
        for (int i = 0; i < Table.Length; i++)
            if (Table[i][0] == id) return Table[i];
        return Table[0];
    }

    /// <summary>
    /// Does nothing until Init sets _out, and swallows any exception from the sink so logging
    /// cannot break the config code that calls it.
    /// </summary>
    internal static void Log(string m)
    {
        try { if (_out != null) _out(m); }
        catch { }
    }

    public static void Init(ConfigFile c, Action<string> log)
    {
        Cfg = c;
        _out = log;
        LanguageEntry = c.Bind(SecLang, KeyLang, "中文",
            new ConfigDescription("界面语言 / Interface language（改完立即生效，不用重启 / applies immediately, no restart needed）",
                new AcceptableValueList<string>("中文", "English")));
        // Any value other than "English" counts as Chinese.
        IsEnglish = LanguageEntry.Value == "English";
    }

    /// <summary>
    /// Must run after Init, otherwise LanguageEntry is still null and nothing subscribes.
    /// </summary>
    public static void Hook()
    {
        if (LanguageEntry != null) LanguageEntry.SettingChanged += OnLangChanged;
    }

    private static void OnLangChanged(object sender, EventArgs e)
    {
        try
        {
            bool en = LanguageEntry != null && LanguageEntry.Value == "English";
            // Returning early when the language is unchanged also makes a re-raised event or a
            // second subscription harmless.
            if (en == IsEnglish) return;
            IsEnglish = en;
            ConfigFile file = Cfg;
            int relabeled = 0, skipped = 0;
            // If the entry dictionary cannot be found, EntriesDict returns an empty table, so
            // nothing is renamed but the save and purge still run.
            foreach (DictionaryEntry pair in EntriesDict(file))
            {
                var entry = pair.Value as ConfigEntryBase;
                if (entry == null || entry == LanguageEntry) continue;
                string id = IdOf(entry.Definition);
                // Entries whose section and key match no Table row keep their names and are
                // counted as skipped.
                if (id == null) { skipped++; continue; }
                try
                {
                    // Both properties are written through their backing fields by SetBacking. A
                    // failure is logged, and the entry then counts as neither relabeled nor
                    // skipped.
                    SetBacking(entry, "Definition", typeof(ConfigDefinition), new ConfigDefinition(Sec(id, en), Key(id, en)));
                    SetBacking(entry, "Description", typeof(ConfigDescription), BuildDesc(id, en, entry.Description));
                    relabeled++;
                }
                catch (Exception ex) { Log("relabel " + id + " fail: " + ex.Message); }
            }
            // The dictionary is re-keyed before saving so that later lookups by the new names find
            // the entries. The result is only logged.
            bool ok = RebuildEntries(file);
            try { file.Save(); }
            catch (Exception ex) { Log("save fail: " + ex.Message); }
            // IsEnglish already holds the new language here, so this drops any orphaned copies
            // stored under the old language's names.
            PurgeOther(file);
            Log("switch -> " + (en ? "English" : "Chinese") + " relabeled=" + relabeled + " skipped=" + skipped + " dict=" + (ok ? "ok" : "FAIL"));
            // Delays the rebuild; for example, a switch at Time.time 10 sets 10.15, and the first
            // RefreshTick at or after 10.15 rebuilds the menu.
            _uiAt = UnityEngine.Time.time + 0.15f;
        }
        catch (Exception ex)
        {
            Log("switch fail: " + ex);
        }
    }

    /// <summary>
    /// Has to be polled repeatedly. It fires once per queued switch because it clears _uiAt before
    /// rebuilding.
    /// </summary>
    public static void RefreshTick()
    {
        if (_uiAt <= 0f || UnityEngine.Time.time < _uiAt) return;
        _uiAt = 0f;
        RefreshMenu();
    }

    // 配置菜单开着时，关掉叠加页并重建，让新标签立刻显示
    private static void RefreshMenu()
    {
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        try
        {
            Type menuApi = FindType("MenuLib.MenuAPI");
            Type configMenu = FindType("REPOConfig.ConfigMenu");
            if (configMenu == null) { Log("menu: ConfigMenu not found"); return; }
            // The open flag is read by reflection. A missing field or a failed read counts as
            // closed, and then no rebuild happens.
            FieldInfo opened = configMenu.GetField("hasPopupMenuOpened", flags);
            bool isOpen = false;
            try { isOpen = opened != null && opened.GetValue(null) is bool b && b; }
            catch { }
            if (!isOpen) { Log("menu closed, skip refresh"); return; }
            // A missing MenuAPI type or close method is tolerated, and CreateModMenu still runs.
            if (menuApi != null)
            {
                MethodInfo close = menuApi.GetMethod("CloseAllPagesAddedOnTop", flags);
                if (close != null) close.Invoke(null, DefArgs(close));
            }
            MethodInfo create = configMenu.GetMethod("CreateModMenu", flags);
            // Invoked only when it takes no parameters; any other signature is skipped silently.
            if (create != null && create.GetParameters().Length == 0) create.Invoke(null, null);
            Log("menu rebuilt");
        }
        catch (Exception ex)
        {
            Log("menu refresh fail: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds placeholder arguments: bool gets true, other value types get their default, and
    /// references get null. For example, (bool, int, string) becomes {true, 0, null}.
    /// </summary>
    private static object[] DefArgs(MethodInfo m)
    {
        ParameterInfo[] ps = m.GetParameters();
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            Type t = ps[i].ParameterType;
            if (t == typeof(bool)) args[i] = true;
            else if (t.IsValueType) args[i] = Activator.CreateInstance(t);
            else args[i] = null;
        }
        return args;
    }

    /// <summary>
    /// Returns the first loaded assembly's match. It returns null when no assembly has the type or
    /// when enumeration throws.
    /// </summary>
    private static Type FindType(string fullName)
    {
        try
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm == null) continue;
                Type t = asm.GetType(fullName, false);
                if (t != null) return t;
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Section and key are each compared against both languages on their own, so a mixed pair such
    /// as an English key under a Chinese section also matches. The first row in Table order wins.
    /// </summary>
    private static string IdOf(ConfigDefinition d)
    {
        if (d == null) return null;
        for (int i = 0; i < Ids.Length; i++)
        {
            string id = Ids[i];
            if (d.Key == Key(id, true) || d.Key == Key(id, false))
                if (d.Section == Sec(id, true) || d.Section == Sec(id, false))
                    return id;
        }
        return null;
    }

    /// <summary>
    /// Only the text is replaced. The old range and tags are kept, so "pity" keeps its -80..-10
    /// range after a switch. Entries with neither get a plain description.
    /// </summary>
    private static ConfigDescription BuildDesc(string id, bool en, ConfigDescription old)
    {
        string text = Desc(id, en);
        AcceptableValueBase range = old != null ? old.AcceptableValues : null;
        object[] tags = old != null ? old.Tags : null;
        if (range == null && (tags == null || tags.Length == 0))
            return new ConfigDescription(text, null);
        return new ConfigDescription(text, range, tags ?? new object[0]);
    }

    /// <summary>
    /// Walks from the most derived type up to the base types. The first instance field of exactly
    /// fieldType whose name contains hint is written. It throws when none matches, and the caller
    /// logs that per entry.
    /// </summary>
    private static void SetBacking(object entry, string hint, Type fieldType, object value)
    {
        for (Type t = entry.GetType(); t != null; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (f.FieldType == fieldType && f.Name.IndexOf(hint, StringComparison.Ordinal) >= 0)
                {
                    f.SetValue(entry, value);
                    return;
                }
            }
        }
        throw new Exception(hint + " backing field not found");
    }

    /// <summary>
    /// Tries the auto-property backing field first, then the first field of an IDictionary type.
    /// Only a non-null result is effectively cached, so a failed lookup is retried on the next
    /// call.
    /// </summary>
    private static FieldInfo EntriesField(ConfigFile c)
    {
        if (_fEntries != null) return _fEntries;
        Type t = typeof(ConfigFile);
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        FieldInfo f = t.GetField("<Entries>k__BackingField", flags);
        if (f == null)
        {
            FieldInfo[] all = t.GetFields(flags);
            for (int i = 0; i < all.Length; i++)
            {
                if (typeof(IDictionary).IsAssignableFrom(all[i].FieldType)) { f = all[i]; break; }
            }
        }
        _fEntries = f;
        return f;
    }

    private static IDictionary EntriesDict(ConfigFile c)
    {
        FieldInfo f = EntriesField(c);
        if (f == null) return new Hashtable();
        return f.GetValue(c) as IDictionary ?? new Hashtable();
    }

    // 条目改名后字典里的键还是旧定义，按新定义重建一份
    private static bool RebuildEntries(ConfigFile c)
    {
        FieldInfo f = EntriesField(c);
        if (f == null) return false;
        try
        {
            var dict = f.GetValue(c) as IDictionary;
            if (dict == null) return false;
            // Creates a fresh instance of the same dictionary type, which needs a parameterless
            // constructor. It is filled keyed by each entry's current Definition, which holds the
            // new names after relabeling.
            var fresh = (IDictionary)Activator.CreateInstance(dict.GetType());
            foreach (DictionaryEntry pair in dict)
            {
                var entry = pair.Value as ConfigEntryBase;
                if (entry != null) fresh[entry.Definition] = entry;
            }
            f.SetValue(c, fresh);
            // Reports failure when counts differ, for example when two entries now share one
            // definition and collapse into one slot. The fresh dictionary is installed anyway.
            return fresh.Count == dict.Count;
        }
        catch (Exception ex)
        {
            Log("rebuild entries fail " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Needs Init first, because IsEnglish picks which names the entry is bound under.
    /// </summary>
    public static ConfigEntry<T> BindEntry<T>(ConfigFile c, string id, T def, AcceptableValueBase range = null)
    {
        var cur = new ConfigDefinition(Sec(id, IsEnglish), Key(id, IsEnglish));
        var other = new ConfigDefinition(Sec(id, !IsEnglish), Key(id, !IsEnglish));
        string saved = null;
        IDictionary orphans = Orphans(c);
        if (orphans != null)
        {
            // A value saved under the current language's names wins over one saved under the other
            // language's names. Only string orphans are used.
            if (orphans.Contains(cur)) saved = orphans[cur] as string;
            else if (orphans.Contains(other)) saved = orphans[other] as string;
        }
        var desc = new ConfigDescription(Desc(id, IsEnglish), range);
        ConfigEntry<T> entry = c.Bind(cur, def, desc);
        // A missing or empty saved value leaves the value from Bind. An orphan under the other
        // language's names stays in place until PurgeOther removes it.
        if (!string.IsNullOrEmpty(saved))
        {
            // If the saved text does not parse, the error is logged and the entry keeps its bound
            // value.
            try { entry.SetSerializedValue(saved); }
            catch (Exception ex) { Log("migrate " + id + " fail: " + ex.Message); }
        }
        return entry;
    }

    /// <summary>
    /// Meant to run after every entry is bound, so values under the other language's names have
    /// already been migrated by BindEntry before their orphans are removed.
    /// </summary>
    public static void PurgeOther(ConfigFile c)
    {
        IDictionary orphans = Orphans(c);
        if (orphans == null) return;
        bool changed = false;
        for (int i = 0; i < Ids.Length; i++)
        {
            string id = Ids[i];
            var otherDef = new ConfigDefinition(Sec(id, !IsEnglish), Key(id, !IsEnglish));
            if (orphans.Contains(otherDef)) { orphans.Remove(otherDef); changed = true; }
        }
        var stale = new ArrayList();
        // Matching definitions are collected first and removed afterwards, because changing a
        // dictionary while enumerating it throws.
        foreach (DictionaryEntry pair in orphans)
        {
            var d = pair.Key as ConfigDefinition;
            if (d != null && d.Section != null && d.Section.StartsWith("2.旧无敌")) stale.Add(d);
        }
        for (int i = 0; i < stale.Count; i++) { orphans.Remove(stale[i]); changed = true; }
        // Saves only when something was removed.
        if (changed)
        {
            try { c.Save(); }
            catch (Exception ex) { Log("purge save fail " + ex.Message); }
        }
    }

    /// <summary>
    /// Returns null when the property is missing or the read throws. Callers then skip their orphan
    /// handling.
    /// </summary>
    private static IDictionary Orphans(ConfigFile c)
    {
        try
        {
            PropertyInfo p = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (p == null) return null;
            return p.GetValue(c, null) as IDictionary;
        }
        catch
        {
            return null;
        }
    }
}
