/*
 * Mutable per-object record for one tracked component: safe position and timing, grab and push
 * timing, fall-damage guard state, rescue counters, a display label and the lowest Y seen.
 */
using UnityEngine;

namespace ValdaRex;

internal class Tracked
{
    public Component Target;
    public Vector3        SafePos;
    public float          SafeAt;
    public float          LastGrab;
    public float          NextPush;     // 坑内循环弹射：下一次给推力的时刻
    public bool           Guarded;      // 掉坑期间给它上的「制动豁免」。落回安全点必须撤掉，否则它永久免疫敲打、弹都弹不起来
    public bool           OrigDisable;  // 掉坑前它自己关没关 disableFallDamage
    public float LastSave;       // 上次救回的时间
    public float LastPit;        // 上次掉坑的时间
    public float CalmAt;         // 「已回到安全高度」的起始时间，用于带延时的掉坑判定
    public bool  HasSafe;        // SafePos 是否真的被赋值过（从未赋值不能当坐标用）
    public bool  WasHeld;     // 上一帧是否被玩家拿着（没抓过绝不算掉坑）
    public int   Saves;          // 累计救回次数
    public string Label = "item";
    public float   MinY = 9999f; // 记录到的最低点世界 Y
}
