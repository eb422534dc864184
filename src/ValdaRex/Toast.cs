/*
 * Keeps up to five short-lived text lines and draws them with IMGUI, stacked near the right edge
 * of the screen, each fading out over its last 0.6 s.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValdaRex
{
    // 右侧/下方淡绿字提示
    internal static class Toast
    {
        private static readonly List<Item> _items = new List<Item>();
        private static GUIStyle _style;

        private class Item { public string Text; public float Until; }

        public static void Push(string name)
        {
            // Lifetimes use unscaled time, so a changed timeScale doesn't stretch them. With a
            // sixth entry, the oldest one is dropped.
            _items.Add(new Item { Text = name, Until = Time.unscaledTime + 2.6f });
            if (_items.Count > 5) _items.RemoveAt(0);   // 最多 5 条, 别刷屏
        }

        public static void Draw()
        {
            float now = Time.unscaledTime;
            // Walks backwards so removals don't shift the indices still to be checked.
            for (int i = _items.Count - 1; i >= 0; i--) if (_items[i].Until < now) _items.RemoveAt(i);
            if (_items.Count == 0) return;
            // The style is built lazily because GUI.skin can only be used during OnGUI.
            if (_style == null) { _style = new GUIStyle(GUI.skin.label); _style.fontSize = 17; _style.alignment = TextAnchor.MiddleRight; }
            float y0 = Screen.height * 0.64f;   // 屏幕下方小字
            for (int j = 0; j < _items.Count; j++)
            {
                Item it = _items[j];
                float left = it.Until - now;
                // Example: alpha stays at 0.95 until 0.6 s remain; at 0.3 s left it is 0.5 × 0.95
                // = 0.475.
                float alpha = left > 0.6f ? 0.95f : Mathf.Clamp01(left / 0.6f) * 0.95f;
                _style.normal.textColor = new Color(0.55f, 1.00f, 0.62f, alpha);
                // Rows are 23 px apart, starting at 64% of the screen height with the oldest on
                // top, in a 320 px box that ends 20 px from the right edge.
                GUI.Label(new Rect(Screen.width - 340f, y0 + j * 23f, 320f, 23f), "PitSave  saved " + it.Text, _style);
            }
        }
    }
}
