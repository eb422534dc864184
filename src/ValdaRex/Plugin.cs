/*
 * Plugin entry point loaded by BepInEx. Awake binds config, hooks the language code and attaches
 * the diagnostic runner, each inside its own try, so one failure doesn't stop the rest. Every
 * frame, Update refreshes the language, runs Pit.Tick and periodically writes a heartbeat. OnGUI
 * draws the pending toasts.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ValdaRex
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BepInEx.BaseUnityPlugin
    {
        public const string GUID = "com.branonix.pitsave";
        public const string NAME = "PitSave";
        public const string VERSION = "1.1.0";

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static Plugin Instance;

        private float _hbNext;
        private float _errNext;
        private int _tickCount;

        private void Awake()
        {
            // Log must be set before any Update, because Pit and the other statics use Plugin.Log
            // without checking it for null.
            Instance = this;
            Log = Logger;
            try { PluginConfig.Bind(Config); }
            catch (Exception ex) { Log.LogError("[awake] cfg ex " + ex.Message); }
            try { Lang.Hook(); }
            catch (Exception ex) { Log.LogError("[awake] lang hook ex " + ex.Message); }

            PitRunner runner = null;
            try { runner = gameObject.AddComponent<PitRunner>(); }
            catch (Exception ex) { Log.LogError("[awake] add runner ex " + ex.Message); }
            Log.LogInfo(NAME + " " + VERSION + " loaded runner=" + (runner != null)
                + " goAct=" + gameObject.activeInHierarchy + " hide=" + gameObject.hideFlags
                + " selfEn=" + enabled + " scene=" + SceneManager.GetActiveScene().name);
        }

        private void Start()
        {
            Log.LogInfo("[start] plugin Start fired");
        }

        private void Update()
        {
            _tickCount++;
            try { Lang.RefreshTick(); } catch { }
            try { Pit.Tick(); }
            catch (Exception ex)
            {
                // Throttled by unscaled time, so an error that repeats every frame is logged once
                // per 5 s; the exception still ends that frame's tick.
                if (Time.unscaledTime > _errNext)
                {
                    _errNext = Time.unscaledTime + 5f;
                    if (Log != null) Log.LogError("[tick-ex] " + ex.GetType().Name + " " + ex.Message);
                }
            }

            if (Time.unscaledTime > _hbNext)
            {
                // The heartbeat logs every 15 unscaled seconds. ticks counts Update calls since
                // load, and host comes from IsHost's one-second cache.
                _hbNext = Time.unscaledTime + 15f;
                bool en = PluginConfig.Enabled != null && PluginConfig.Enabled.Value;
                bool host = false;
                try { host = Pit.IsHost(); } catch { }
                Log.LogInfo("[hb] alive en=" + en + " host=" + host + " ticks=" + _tickCount + " lvl=" + SceneManager.GetActiveScene().name);
            }
        }

        private void OnGUI()
        {
            try { Toast.Draw(); } catch { }
        }
    }
}
