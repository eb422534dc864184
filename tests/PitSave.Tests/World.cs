using System;
using System.IO;
using UnityEngine;
using ValdaRex;
using Xunit;

// Pit, Lang, PluginConfig and the engine stand-in keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PitSave.Tests
{
    // The host's part, as the loader and the game do it: an empty level, the config file, the
    // plug-in on its manager object, and frames.
    internal static class World
    {
        public static readonly string CfgPath = Path.Combine("BepInEx", "config", Plugin.GUID + ".cfg");

        public static string CfgText => File.ReadAllText(CfgPath);

        // Clears the last test's level, writes the given config text (none: no file) and loads the
        // plug-in. The clocks move past every timer and notice that the last test left running.
        public static Plugin Load(string cfg = null)
        {
            foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(typeof(GameObject))) UnityEngine.Object.Destroy(o);
            SemiFunc.joinedClient = false;
            REPOConfig.ConfigMenu.hasPopupMenuOpened = false;
            Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
            if (cfg == null) File.Delete(CfgPath);
            else File.WriteAllText(CfgPath, cfg);
            Engine.Step(3f);
            return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        // A grab object resting at the spot, with its impact detector; a valuable unless dollars is null.
        public static PhysGrabObject Item(Vector3 at, bool body = true, float? dollars = 100f)
        {
            var go = new GameObject("Item");
            go.transform.position = at;
            if (body) go.AddComponent<Rigidbody>();
            go.AddComponent<PhysGrabObjectImpactDetector>();
            if (dollars != null) go.AddComponent<ValuableObject>().dollarValueCurrent = dollars.Value;
            return go.AddComponent<PhysGrabObject>();
        }

        // Into the pit as the game's physics would put it: 13 m down, 6 m to the side, falling.
        public static void Drop(PhysGrabObject item)
        {
            item.transform.position += new Vector3(6f, -13f, 0f);
            if (item.rb != null) item.rb.velocity = new Vector3(0f, -8f, 0f);
        }

        // Back on the floor where it rested, at rest.
        public static void Land(PhysGrabObject item)
        {
            item.transform.position += new Vector3(-6f, 13f, 0f);
            item.rb.velocity = Vector3.zero;
        }

        // Runs frames of 50 ms and returns what was written meanwhile: log lines and GUI labels.
        public static string Run(float seconds)
        {
            TextWriter was = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { for (float t = 0f; t < seconds; t += 0.05f) Engine.Step(0.05f); }
            finally { Console.SetOut(was); }
            return output.ToString();
        }
    }
}
