/*
 * Declares the plugin's settings and binds each one through Lang, so its section, key and
 * description follow the chosen language. Bind must run once with the plugin's ConfigFile before
 * any field is read. It first initialises Lang, then binds every entry with its default and range.
 * After that it moves two values that still equal exactly 14 and 1.25 to the current defaults, and
 * finally removes orphaned copies stored under the other language's names.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValdaRex;

internal static class PluginConfig
{
    /// <summary>
    /// Every field stays null until Bind has run.
    /// </summary>
    public static ConfigEntry<bool>  Enabled;
    public static ConfigEntry<float> PitY;
    public static ConfigEntry<float> SafeMinY;
    public static ConfigEntry<float> SafeMaxY;
    public static ConfigEntry<float> LiftY;
    public static ConfigEntry<float> SaveCooldown;
    public static ConfigEntry<float> FallDepth;     // 低于记录的安全点这么多才算掉坑
    public static ConfigEntry<float> BounceSpeed;   // 弹射水平速度（m/s），填多少就是多少
    public static ConfigEntry<float> PushInterval;
    public static ConfigEntry<float> PushRise;
    public static ConfigEntry<bool>  NativePitEffect;
    public static ConfigEntry<bool>  IncludeEnemyValuable;
    public static ConfigEntry<bool>  ShowToast;
    public static ConfigEntry<float> ScanInterval;
    public static ConfigEntry<bool>  DebugLog;
    /// <summary>
    /// Wraps AcceptableValueRange&lt;float&gt;; integer bounds such as Range(-80, -10) convert to
    /// floats.
    /// </summary>
    private static AcceptableValueBase Range(float min, float max)
        => new AcceptableValueRange<float>(min, max);

    public static void Bind(ConfigFile c)
    {
        // Init has to come before any BindEntry call, because it sets Lang.IsEnglish, which picks
        // the names used. The log sink skips messages while Plugin.Log is null.
        Lang.Init(c, s => { if (Plugin.Log != null) Plugin.Log.LogInfo(s); });
        Enabled             = Lang.BindEntry<bool>(c, "en", true);
        // Each Range is attached to the entry's description and carried over when the label is
        // switched at runtime.
        PitY                = Lang.BindEntry<float>(c, "pity", -25f, Range(-80, -10));
        SafeMinY            = Lang.BindEntry<float>(c, "safemin", -2f, Range(-20, 10));
        SafeMaxY            = Lang.BindEntry<float>(c, "safemax", 60f, Range(10, 150));
        LiftY               = Lang.BindEntry<float>(c, "lift", 1.5f, Range(0, 8));
        SaveCooldown        = Lang.BindEntry<float>(c, "cooldown", 2f, Range(0, 10));
        FallDepth           = Lang.BindEntry<float>(c, "falldepth", 4f, Range(1, 20));
        BounceSpeed         = Lang.BindEntry<float>(c, "bounce", 40f, Range(2, 60));
        PushInterval        = Lang.BindEntry<float>(c, "pushint", 0.35f, Range(0.1f, 2f));
        PushRise            = Lang.BindEntry<float>(c, "pushrise", 2f, Range(0.3f, 3f));
        NativePitEffect     = Lang.BindEntry<bool>(c, "native", true);
        IncludeEnemyValuable= Lang.BindEntry<bool>(c, "enemyval", true);
        ShowToast           = Lang.BindEntry<bool>(c, "toast", true);
        ScanInterval        = Lang.BindEntry<float>(c, "scan", 0.15f, Range(0.05f, 1f));
        DebugLog            = Lang.BindEntry<bool>(c, "dbg", false);
        // 旧默认值迁移：原默认 14 偏软、原默认 1.25 偏弱，老玩家按旧值存着就拿不到新默认。
        // 只在和旧默认恰好相等时才迁移，玩家自己调过的值不动。
        if (Mathf.Approximately(BounceSpeed.Value, 14f)) BounceSpeed.Value = 40f;
        if (Mathf.Approximately(PushRise.Value, 1.25f))  PushRise.Value    = 2f;
        Lang.PurgeOther(c);   // 摘掉对面语言的幽灵条目
    }
}
