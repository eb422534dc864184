/*
 * Runs only on the host or in single player. Once per scan interval it finds every grabbable
 * physics object that carries a valuable component and keeps a record for each one: its last safe
 * resting point, its lowest height and whether it is held. When an unheld item sinks more than the
 * fall depth below its safe point, or below the absolute floor, it sets the impact detector's
 * destroyDisable flag. It then gives the rigidbody one upward, inward velocity and lights the
 * item's own pit effect for up to 15 seconds. The flag is restored once the item is held, or after
 * it has stayed calm on safe ground for over 1.2 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ValdaRex
{
    // 坑保：只监视并轻推【物品】(活的高价值), 绝不碰机器人/玩家/活怪
    internal static class Pit
    {
        /// <summary>
        /// _nextScan uses unscaled time and gates the item scan; _nextClean uses scaled Time.time
        /// and gates Cleanup.
        /// </summary>
        private static float _nextScan;
        private static float _nextClean;
        /// <summary>
        /// Ready resolves the first three once, and FxGet resolves TEffect lazily; null means the
        /// type was not found.
        /// </summary>
        private static System.Type TPgo, TVal, TEnemyVal, TEffect;
        /// <summary>
        /// Ready fetches FindObjectsOfType(Type) by reflection; while this is null, FindAll falls
        /// back to Resources.FindObjectsOfTypeAll.
        /// </summary>
        private static MethodInfo MFindObjects;   // 只找指定类型, 无泛型无数组
        private static bool _ready;

        // === 联机门闸: 只有 主机/单机 才轻推救物品; 非主机绝不改别人物理 ===
        private static System.Type TSemi;
        private static MethodInfo MIsHost;
        /// <summary>
        /// Cached IsHost answer, refreshed at most once per unscaled second through _hostNext.
        /// </summary>
        private static bool _host;
        private static float _hostNext;
        /// <summary>
        /// Both Tick branches share this flag, so only the first host check after load is logged,
        /// whichever way it went.
        /// </summary>
        private static bool _hostLogged;

        /// <summary>
        /// Counts effect activations; only the first three are logged, and FxOff stops logging once
        /// the count passes three.
        /// </summary>
        private static int _fxOn;
        private static bool _fxWarned;
        private static System.Type TImp;
        private static bool _gWarned;

        /// <summary>
        /// Caches the answer for one second of unscaled time. If SemiFunc or its parameterless
        /// static IsMasterClientOrSingleplayer can't be found, or the call throws, the result is
        /// true, so a failed lookup behaves like single player.
        /// </summary>
        public static bool IsHost()
        {
            if (Time.unscaledTime < _hostNext) return _host;
            _hostNext = Time.unscaledTime + 1f;
            try
            {
                if (TSemi == null) TSemi = ReflectionHelper.FindType("SemiFunc");
                if (MIsHost == null && TSemi != null)
                    MIsHost = TSemi.GetMethod("IsMasterClientOrSingleplayer",
                        BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (MIsHost == null) { _host = true; return true; } // 取不到就沿用旧行为(单机)
                _host = (bool)MIsHost.Invoke(null, null);
            }
            catch { _host = true; }
            return _host;
        }

        public static void Tick()
        {
            // Config may be unbound if Bind failed in Awake; a null Enabled is treated as off.
            if (PluginConfig.Enabled == null || !PluginConfig.Enabled.Value) return;

            // 非主机: 整个模组立刻空转
            if (!IsHost())
            {
                if (!_hostLogged) { _hostLogged = true; Plugin.Log.LogWarning("[host] NOT host, idle"); }
                return;
            }
            if (!_hostLogged) { _hostLogged = true; Plugin.Log.LogInfo("[host] active isHost=true enabled=" + PluginConfig.Enabled.Value); }

            // 清理已过期的保护记录
            ProtectTick();

            // FindType caches misses, so if PhysGrabObject or ValuableObject is absent on the
            // first try, _ready stays false and the scan never runs.
            Ready();
            if (!_ready) return;

            FxTick(Time.time);   // 先关掉超时的特效, 防粒子残留

            // Example: a configured interval of 0 still scans at most 20 times a second (0.05 s),
            // and 5 still scans once a second.
            float iv = Mathf.Clamp(PluginConfig.ScanInterval.Value, 0.05f, 1.0f);
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + iv;

            UnityEngine.Object[] all = FindAll(TPgo);
            if (all == null || all.Length == 0) return;

            float now = Time.time;
            // drop is at least 1.5 m; pitFloor never goes below -30, so a PitY of -100 still
            // triggers at y < -30.
            float drop = Mathf.Max(1.5f, PluginConfig.FallDepth.Value);
            float pitFloor = Mathf.Max(PluginConfig.PitY.Value, -30f); // 没安全点时的绝对兜底

            for (int i = 0; i < all.Length; i++)
            {
                Component pgo = all[i] as Component;
                if (pgo == null) continue;
                GameObject go = pgo.gameObject;
                if (go == null || !go.activeInHierarchy) continue;

                // Enemy valuables count only when IncludeEnemyValuable is on and their type was
                // found; every other grabbable is skipped.
                bool isObj = go.GetComponent(TVal) != null;
                if (!isObj && PluginConfig.IncludeEnemyValuable.Value && TEnemyVal != null)
                    isObj = go.GetComponent(TEnemyVal) != null;
                if (!isObj) continue; // 只看物品, 视而不见机器人

                // Records are keyed by GameObject instance ID. Target is refreshed on every scan
                // so that Cleanup can tell when the object has been destroyed.
                int id = go.GetInstanceID();
                Tracked tr;
                if (!_map.TryGetValue(id, out tr))
                {
                    tr = new Tracked();
                    tr.Label = LabelOf(pgo);
                    _map[id] = tr;
                }
                tr.Target = pgo;

                Vector3 pos = pgo.transform.position;
                // MinY only ever decreases; it is reported when the record is dropped.
                if (pos.y < tr.MinY) tr.MinY = pos.y;

                // 记录"安全地面"= 它实际呆过的平面(只认配置的高度范围内)
                if (pos.y > PluginConfig.SafeMinY.Value && pos.y < PluginConfig.SafeMaxY.Value && now - tr.SafeAt > 0.4f)
                {
                    tr.SafePos = pos;
                    tr.SafeAt = now;
                    tr.HasSafe = true;
                }

                float vy = 0f;
                // The rigidbody is read by the member name "rb"; without one, vy stays 0 and flat
                // stays 0 below.
                Rigidbody rb = ReflectionHelper.Get(pgo, "rb") as Rigidbody;
                if (rb != null) vy = rb.velocity.y;

                bool grab = GrabCount(pgo) > 0;
                // LastGrab is set only on the scan where holding starts, because WasHeld carries
                // the previous scan's state.
                if (grab && !tr.WasHeld) tr.LastGrab = now; // 刚被抓起: 记下时间
                tr.WasHeld = grab;

                // Example: with a safe point at y=2 and drop 1.5, the item counts as below once y
                // < 0.5. Without a safe point, only pitFloor applies.
                bool below = tr.HasSafe && pos.y < tr.SafePos.y - drop;
                bool belowFloor = pos.y < pitFloor;
                bool falling = below || belowFloor;

                if (falling && !grab)
                {
                    SetGuard(pgo, tr, true);  // 掉坑时先开防破坏
                    tr.LastPit = now;
                    tr.CalmAt = 0;
                    // The guard and LastPit are set on every falling scan. A push happens only
                    // when the item is not already rising at 1 m/s or more, and no sooner than
                    // PushInterval (clamped to 0.6–1.5 s) after the previous one.
                    if (now >= tr.NextPush && vy < 1.0f)
                    {
                        tr.NextPush = now + Mathf.Clamp(PluginConfig.PushInterval.Value, 0.6f, 1.5f);
                        tr.LastSave = now;
                        tr.Saves++;
                        Bounce(pgo, tr, pos);
                        LightFx(pgo, id);
                    }
                }
                else
                {
                    // With no recorded safe point, the item counts as safe. Otherwise it must be
                    // within 1 m of its safe height, e.g. a safe y of 2 means safe for y >= 1.
                    // Between 1 m and the drop depth below, the item is neither falling nor safe,
                    // so Saves and the effect are left as they are.
                    bool safe = !tr.HasSafe || pos.y >= tr.SafePos.y - 1.0f;
                    if (safe) tr.Saves = 0; // 卡在安全地面 = 真落定, 清计数

                    float flat = 0f;
                    if (rb != null)
                    {
                        Vector3 v = rb.velocity;
                        flat = Mathf.Sqrt(v.x * v.x + v.z * v.z);
                    }
                    // Calm needs vertical speed under 0.6 and horizontal speed under 1.2. CalmAt
                    // keeps the time calm began and resets to 0 as soon as the item stops being
                    // calm.
                    bool calm = !grab && safe && Mathf.Abs(vy) < 0.6f && flat < 1.2f;
                    if (calm)
                    { if (tr.CalmAt <= 0f) tr.CalmAt = now; }
                    else tr.CalmAt = 0;

                    // 被拿着 = 立刻撤防, 还原物品自己的破坏设定
                    if (grab) SetGuard(pgo, tr, false);
                    // 没在掉且已落定 = 1.2s 后撤防
                    else if (calm && now - tr.CalmAt > 1.2f) SetGuard(pgo, tr, false);

                    if (grab || safe) FxOff(id);
                }
            }

            // Cleanup runs on its own 10 s timer after the loop, so records for destroyed items
            // can linger that long.
            Cleanup(now);
        }

        /// <summary>
        /// Reads playerGrabbing by name. A list gives its Count directly, and another type gives
        /// its public Count property. A missing member or a failed read gives 0, which Tick treats
        /// as not held.
        /// </summary>
        private static int GrabCount(Component pgo)
        {
            object o = ReflectionHelper.Get(pgo, "playerGrabbing");
            if (o == null) return 0;
            IList il = o as IList;
            if (il != null) return il.Count;
            try
            {
                PropertyInfo p = o.GetType().GetProperty("Count");
                if (p != null) return ReflectionHelper.Int(p.GetValue(o));
            }
            catch { }
            return 0;
        }

        // 把物品轻推上安全地面(只加一次性速度, 交还给引擎, 不加 hitForce; 没刚体时才直接挪位置)
        public static void Bounce(Component pgo, Tracked tr, Vector3 cur)
        {
            // Any failure here is logged as a warning and the item gets no push this time; Tick's
            // NextPush still delays the next attempt.
            try
            {
                // 1) 目标 = 记录的安全地面, 没有则用兜底点
                Vector3 target = (tr != null && tr.HasSafe) ? tr.SafePos : FallbackPos();

                // Only the horizontal direction toward the target is kept. Within 1 cm
                // horizontally, world forward is used instead, so a zero vector is never
                // normalized.
                Vector3 dir = target - cur;
                dir.y = 0f;
                float flat = dir.magnitude;
                if (flat < 0.01f) dir = Vector3.forward;
                dir = dir.normalized;

                // 触发原生坑底闪烁
                if (PluginConfig.NativePitEffect != null && PluginConfig.NativePitEffect.Value)
                {
                    try { ReflectionHelper.Call(pgo, "DeathPitEffectCreate"); } catch { }
                }

                Rigidbody rb = ReflectionHelper.Get(pgo, "rb") as Rigidbody;

                if (rb == null)
                {
                    // 兜底: 没有刚体 = 直接挪到安全点上方
                    Vector3 up = target; up.y += Mathf.Max(0.5f, PluginConfig.LiftY.Value);
                    // Teleport is tried by name with position and rotation, and the transform is
                    // then set directly, so the move happens even where no such two-argument
                    // method exists.
                    try { ReflectionHelper.Call(pgo, "Teleport", up, pgo.transform.rotation); } catch { }
                    pgo.transform.position = up;
                    Plugin.Log.LogInfo("[tp] " + LabelOf(pgo) + " y=" + cur.y.ToString("F1") + " (no rigidbody)");
                    return;
                }

                // 2) 只给一次性速度, 之后【完全交还物理引擎】(不持续施力)
                float spd = Mathf.Clamp(PluginConfig.BounceSpeed.Value, 2f, 60f);

                // 上推按"实际要弹回去的高度"自动缩放: 落得越深冲劲越猛, 浅掉的给小弹起(不弹飞)
                float need = Mathf.Max(0f, target.y - cur.y);                 // 要爬升的高度
                float mul = Mathf.Clamp(PluginConfig.PushRise.Value, 0.3f, 3f);        // 玩家的"弹起感"旋钮(1=原版)
                // Example: a target 8 m above with PushRise 1 gives (6 + 8×0.25)×1 = 8. Depth
                // counts only up to 10 m, so the base tops out at 8.5 before the multiplier. The
                // 4–26 clamp then lifts a PushRise of 0.3 with need 0, which gives 1.8, up to 4.
                float upSpeed = (6.0f + Mathf.Min(need, 10f) * 0.25f) * mul;
                upSpeed = Mathf.Clamp(upSpeed, 4f, 26f);

                // The horizontal part is BounceSpeed (clamped to 2–60) along dir, and the vertical
                // part is replaced by upSpeed.
                Vector3 boost = dir * spd;
                boost.y = upSpeed;

                if (rb.isKinematic) rb.isKinematic = false;   // kinematic 不吃速度, 先关掉
                // The velocity is overwritten rather than added to, so whatever fall speed the
                // item had is discarded.
                rb.velocity = boost;
                rb.angularVelocity = Vector3.zero;            // 清掉旋转, 不加 torque

                if (PluginConfig.ShowToast.Value) Toast.Push(LabelOf(pgo));
                Plugin.Log.LogInfo("[bounce] " + LabelOf(pgo) + " y=" + cur.y.ToString("F1") + " need=" + need.ToString("F1") + " up=" + upSpeed.ToString("F1") + " flat=" + flat.ToString("F1") + " saves=" + (tr == null ? 0 : tr.Saves));
            }
            catch (Exception e) { Plugin.Log.LogWarning("[bounce] FAIL " + e.GetType().Name + " " + e.Message); }
        }

        /// <summary>
        /// Example: a current dollar value of 149.6 gives "$150". Values of 0.5 or less fall back
        /// to the GameObject name, and a failed read gives "item".
        /// </summary>
        private static string LabelOf(Component pgo)
        {
            try
            {
                Component val = pgo.gameObject.GetComponent(TVal);
                if (val != null)
                {
                    object d = ReflectionHelper.Get(val, "dollarValueCurrent");
                    float v = ReflectionHelper.Num(d);
                    if (v > 0.5f) return "$" + Mathf.RoundToInt(v);
                }
                return pgo.gameObject.name;
            }
            catch { }
            return "item";
        }

        // 兜底目标: 卡车安全出生点 → 玩家上方 2m → 原点上方
        private static Vector3 FallbackPos()
        {
            // Each candidate is read from its type's static "instance" member. A missing type, a
            // null instance or an exception moves on to the next candidate.
            try
            {
                Type ts = ReflectionHelper.FindType("TruckSafetySpawnPoint");
                if (ts != null)
                {
                    Component c = ReflectionHelper.Static(ts, "instance") as Component;
                    if (c != null) return c.transform.position;
                }
            }
            catch { }
            try
            {
                Type pc = ReflectionHelper.FindType("PlayerController");
                if (pc != null)
                {
                    Component c = ReflectionHelper.Static(pc, "instance") as Component;
                    if (c != null) return c.transform.position + Vector3.up * 2f;
                }
            }
            catch { }
            return new Vector3(0f, 2f, 0f);
        }

        // === 原版坑救特效: 复用物品自己那份 deathPitEffect, 每个物品一份状态, 超时关闭 ===
        private static FxState FxGet(Component pgo, int id)
        {
            // Reuses the cached state while its host object still exists. Otherwise it reads the
            // item's deathPitEffect and asks the item to create it once if it is absent. A new
            // state is muted before it is stored, so nothing plays until LightFx starts it.
            try
            {
                FxState st;
                if (_fx.TryGetValue(id, out st) && st != null && st.Host != null) return st;
                GameObject src = ReflectionHelper.Get(pgo, "deathPitEffect") as GameObject;
                if (src == null) { ReflectionHelper.Call(pgo, "DeathPitEffectCreate"); src = ReflectionHelper.Get(pgo, "deathPitEffect") as GameObject; }
                // The shared _fxWarned flag means only the first effect failure of any kind is
                // ever logged.
                if (src == null) { if (!_fxWarned) { _fxWarned = true; Plugin.Log.LogWarning("[fx] 没建出特效"); } return null; }
                if (TEffect == null) TEffect = ReflectionHelper.FindType("DeathPitSaveEffect");
                FxState created = new FxState();
                created.Host = src;
                if (TEffect != null) created.Effect = src.GetComponent(TEffect);
                try { created.Particles = src.GetComponentsInChildren<ParticleSystem>(true); } catch { created.Particles = null; }
                // Zero local position and rotation put the effect exactly on its parent's
                // transform.
                try { src.transform.localPosition = Vector3.zero; src.transform.localRotation = Quaternion.identity; } catch { }
                FxMute(created); _fx[id] = created; return created;
            }
            catch (Exception e) { if (!_fxWarned) { _fxWarned = true; Plugin.Log.LogWarning("[fx] get-fail " + e.GetType().Name + " " + e.Message); } return null; }
        }

        private static void FxMute(FxState st)
        {
            if (st == null) return;
            // Each part is tried separately, so a failing effect component still lets the
            // particles, children included, stop and clear.
            try { if (st.Effect != null) ReflectionHelper.Set(st.Effect, "timeCurrent", 0f); } catch { }
            try // 粒子无条件停并清掉残粒子
            {
                if (st.Particles != null) for (int i = 0; i < st.Particles.Length; i++)
                    { ParticleSystem p = st.Particles[i]; if (p != null) p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); }
            } catch { }
        }

        private static void LightFx(Component pgo, int id)
        {
            try
            {
                if (PluginConfig.NativePitEffect != null && !PluginConfig.NativePitEffect.Value) return;
                FxState st = FxGet(pgo, id);
                if (st == null) return;
                st.Until = Time.time + 15f;  // 最多播 15s
                st.NextReset = 0f;           // 下一帧立刻 Reset
                try { if (st.Effect != null) ReflectionHelper.Call(st.Effect, "Reset"); } catch { }
                // Particles are restarted only when they are not already playing, so repeated
                // pushes don't interrupt emission that is still running.
                try { if (st.Particles != null) for (int i = 0; i < st.Particles.Length; i++) { ParticleSystem p = st.Particles[i]; if (p != null && !p.isPlaying) p.Play(); } } catch { }
                // Counts every activation that got this far; it is never decremented.
                _fxOn++;
                if (_fxOn <= 3) Plugin.Log.LogInfo("[fx] on #" + _fxOn + " " + pgo.gameObject.name);
            }
            catch (Exception e) { if (!_fxWarned) { _fxWarned = true; Plugin.Log.LogWarning("[fx] on-fail " + e.GetType().Name + " " + e.Message); } }
        }

        private static void FxOff(int id)
        {
            FxState st;
            // Items without effect state return at once, so Tick can call this on every held or
            // safe scan.
            if (!_fx.TryGetValue(id, out st)) return;
            FxMute(st); _fx.Remove(id); // 关特效: 停掉粒子并移出列表
            if (_fxOn <= 3) Plugin.Log.LogInfo("[fx] off");
        }

        /// <summary>
        /// Runs every frame, not on the scan interval. Expired or destroyed effects are muted and
        /// collected in _fxGone and removed after the loop, because removing from a Dictionary
        /// while enumerating it would throw.
        /// </summary>
        public static void FxTick(float now)
        {
            if (_fx.Count == 0) return;
            _fxGone.Clear();
            foreach (KeyValuePair<int, FxState> kv in _fx)
            {
                FxState st = kv.Value;
                if (st == null || st.Host == null || now > st.Until) { if (st != null) FxMute(st); _fxGone.Add(kv.Key); continue; }
                try
                {
                    if (st.Effect != null)
                    {
                        // timeCurrent is pinned to 2.5 every frame, and Reset is called at most
                        // once a second until Until passes.
                        ReflectionHelper.Set(st.Effect, "timeCurrent", 2.5f);
                        if (now >= st.NextReset) { st.NextReset = now + 1f; ReflectionHelper.Call(st.Effect, "Reset"); }
                    }
                }
                catch { }
                try { if (st.Particles != null) for (int i = 0; i < st.Particles.Length; i++) { ParticleSystem p = st.Particles[i]; if (p != null && !p.isPlaying) p.Play(); } } catch { }
            }
            for (int i = 0; i < _fxGone.Count; i++) _fx.Remove(_fxGone[i]);
        }

        private static void Cleanup(float now)
        {
            // Runs at most every 10 s of scaled time. Keys are collected in _gone and removed
            // afterwards for the same enumeration reason as FxTick.
            if (now < _nextClean) return;
            _nextClean = now + 10f;
            if (_map.Count == 0) return;
            _gone.Clear();
            foreach (KeyValuePair<int, Tracked> kv in _map)
            {
                Tracked tr = kv.Value;
                // Target compares equal to null once Unity has destroyed the component, which is
                // how removed items are detected.
                if (tr == null || tr.Target == null)
                {
                    if (tr != null)
                    {
                        if (tr.Guarded) { try { SetGuard(tr.Target, tr, false); } catch { } }
                        Plugin.Log.LogInfo("[gone] " + tr.Label + " minY=" + tr.MinY.ToString("F1") + " saves=" + tr.Saves);
                    }
                    _gone.Add(kv.Key);
                }
                else if (tr.Target.gameObject == null) _gone.Add(kv.Key);
            }
            for (int i = 0; i < _gone.Count; i++) _map.Remove(_gone[i]);
        }

        // === 防破坏: 救的期间打开碰撞检测的 destroyDisable, 撤防时还原物品原值 ===
        public static void SetGuard(Component pgo, Tracked tr, bool on)
        {
            // Uses the item's "impactDetector" member, or else a PhysGrabObjectImpactDetector
            // component; with neither, nothing happens. Guarded makes repeated calls harmless. The
            // original destroyDisable is captured only on the first turn-on, so repeated falling
            // scans never overwrite it with the forced true.
            if (pgo == null || tr == null) return;
            try
            {
                GameObject g = pgo.gameObject;
                if (g == null) return;
                if (TImp == null) TImp = ReflectionHelper.FindType("PhysGrabObjectImpactDetector");
                object det = null;
                try { det = ReflectionHelper.Get(pgo, "impactDetector"); } catch { }
                if (det == null && TImp != null) det = g.GetComponent(TImp);
                if (det == null) return;
                if (on)
                {
                    if (tr.Guarded) return;
                    tr.Guarded = true;
                    // A missing member or a non-bool value is recorded as false, and that is what
                    // gets restored.
                    tr.OrigDisable = ReflectionHelper.Bool(ReflectionHelper.Get(det, "destroyDisable"));
                    ReflectionHelper.Set(det, "destroyDisable", true);
                    Plugin.Log.LogInfo("[guard] " + tr.Label + " ON was=" + tr.OrigDisable);
                }
                else
                {
                    if (!tr.Guarded) return;
                    tr.Guarded = false;
                    ReflectionHelper.Set(det, "destroyDisable", tr.OrigDisable); // 撤防 = 还原物品自己的设定
                    Plugin.Log.LogInfo("[guard] " + tr.Label + " off");
                }
            }
            catch (Exception e) { if (!_gWarned) { _gWarned = true; Plugin.Log.LogWarning("[guard] FAIL " + e.GetType().Name + " " + e.Message); } }
        }

        // 让物品在给定秒数内不可破坏
        public static void Protect(Component pgo, float seconds)
        {
            // Null items and zero or negative durations are ignored.
            if (pgo == null || seconds <= 0f) return;
            try
            {
                GameObject g = pgo.gameObject;
                if (g == null) return;
                int id = g.GetInstanceID();
                float t = Time.time + seconds;
                float ex;                                               // 已有的保护撑得一样久 = 跳过
                // Example: existing protection ends at 10.00 s. A new request ending at 10.03 is
                // skipped because 10.00 > 9.98, while one ending at 10.20 replaces it and calls
                // OverrideIndestructible again.
                if (_protUntil.TryGetValue(id, out ex) && ex > t - 0.05f) return;
                _protUntil[id] = t;
                ReflectionHelper.Call(pgo, "OverrideIndestructible", seconds);
            }
            catch { }
        }

        /// <summary>
        /// Only prunes the bookkeeping; nothing is called on the items when their time runs out.
        /// </summary>
        public static void ProtectTick()
        {
            if (_protUntil.Count == 0) return;
            _protGone.Clear();
            foreach (KeyValuePair<int, float> kv in _protUntil)
                if (Time.time >= kv.Value) _protGone.Add(kv.Key);
            for (int i = 0; i < _protGone.Count; i++) _protUntil.Remove(_protGone[i]);
        }

        private static void Ready()
        {
            if (_ready) return;
            TPgo = ReflectionHelper.FindType("PhysGrabObject");
            TVal = ReflectionHelper.FindType("ValuableObject");
            TEnemyVal = ReflectionHelper.FindType("EnemyValuable");
            try { MFindObjects = typeof(UnityEngine.Object).GetMethod("FindObjectsOfType", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Type) }, null); }
            catch { MFindObjects = null; }
            // EnemyValuable and the FindObjectsOfType method are optional; only the two core types
            // decide readiness.
            _ready = TPgo != null && TVal != null;
        }

        // 反射调用 FindObjectsOfType(Type), 失败退 Resources
        private static UnityEngine.Object[] FindAll(Type t)
        {
            try
            {
                if (MFindObjects != null)
                {
                    UnityEngine.Object[] arr = MFindObjects.Invoke(null, new object[] { t }) as UnityEngine.Object[];
                    if (arr != null) return arr;
                }
            }
            catch { }
            // This fallback can also return inactive and non-scene objects; Tick's
            // activeInHierarchy check skips them.
            try { return Resources.FindObjectsOfTypeAll(t); } catch { }
            return new UnityEngine.Object[0];
        }

        // 静态会话状态
        private static readonly Dictionary<int, Tracked> _map = new Dictionary<int, Tracked>();
        /// <summary>
        /// Scratch lists are cleared and reused on each pass to hold keys that are removed after
        /// their dictionary has been enumerated.
        /// </summary>
        private static readonly List<int> _gone = new List<int>();
        /// <summary>
        /// Effect state by instance ID, kept only for items that were pushed and have not yet been
        /// turned off or timed out.
        /// </summary>
        private static readonly Dictionary<int, FxState> _fx = new Dictionary<int, FxState>();
        private static readonly List<int> _fxGone = new List<int>();
        private static readonly Dictionary<int, float> _protUntil = new Dictionary<int, float>(); // OverrideIndestructible 保护(秒)
        private static readonly List<int> _protGone = new List<int>();
    }
}
