/*
 * Adds a component whose Update writes one log line on its first frame, so the log shows whether
 * Update runs on the plugin's GameObject.
 */
using UnityEngine;

namespace ValdaRex
{
    public class PitRunner : MonoBehaviour
    {
        // 诊断用: 只在第一次 Update 时打一条日志
        private bool _said;
        void Update()
        {
            if (_said) return;
            _said = true;
            if (Plugin.Log != null) Plugin.Log.LogInfo("[runner] own Update fired");
        }
    }
}
