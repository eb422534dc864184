// The host's part, as the loader and the game do it: load the plug-in, then run frames.
using UnityEngine;

static class Program
{
    static void Main()
    {
        // The loader adds each plug-in to its own manager object.
        new GameObject("BepInEx_Manager").AddComponent<ValdaRex.Plugin>();
        Run(1f);
    }

    // Frames of a quarter second, a coarse frame rate that keeps the output short.
    static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.25f) Engine.Step(0.25f);
    }
}
