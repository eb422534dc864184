// The host's part, as the loader and the game do it: load the plug-in, build a small level, run
// frames, drop the valuables into a pit as the game's physics would, and let them land.
using System;
using BepInEx.Configuration;
using UnityEngine;

static class Program
{
    static void Main()
    {
        // The game's assembly is loaded before the plug-in's first Update, as in the game.
        new GameObject("Truck").AddComponent<TruckSafetySpawnPoint>().transform.position = new Vector3(0f, 1f, -20f);
        // The loader adds each plug-in to its own manager object.
        var plugin = new GameObject("BepInEx_Manager").AddComponent<ValdaRex.Plugin>();

        PhysGrabObject vase = Item("Vase", new Vector3(4f, 1f, 0f), true, 1200f);
        PhysGrabObject orb = Item("Enemy Orb", new Vector3(-4f, 1f, 0f), true, null);
        orb.gameObject.AddComponent<EnemyValuable>();
        PhysGrabObject statue = Item("Statue", new Vector3(0f, 1f, 4f), false, 300f);
        PhysGrabObject crate = Item("Crate", new Vector3(0f, 1f, -4f), true, null);
        PhysGrabObject[] all = { vase, orb, statue, crate };
        Run(1f);

        Console.WriteLine("-- into the pit, 6 m to the side of where they rested");
        foreach (PhysGrabObject pgo in all)
        {
            pgo.transform.position += new Vector3(6f, -13f, 0f);
            if (pgo.rb != null) pgo.rb.velocity = new Vector3(0f, -8f, 0f);
        }
        Run(0.5f);
        foreach (PhysGrabObject pgo in all)
            Console.WriteLine(pgo.gameObject.name + ": " + (pgo.rb != null ? "velocity " + pgo.rb.velocity : "position " + pgo.transform.position));

        Console.WriteLine("-- landed");
        foreach (PhysGrabObject pgo in all)
        {
            if (pgo.transform.position.y < 0f) pgo.transform.position += new Vector3(-6f, 13f, 0f);
            if (pgo.rb != null) pgo.rb.velocity = Vector3.zero;
        }
        Run(2f);

        Console.WriteLine("-- the statue is destroyed; the next cleanup forgets it");
        UnityEngine.Object.Destroy(statue.gameObject);
        Run(10f);

        // As the config menu does: open it, then switch the language (to the other one each run).
        Console.WriteLine("-- config menu open, language switched");
        REPOConfig.ConfigMenu.CreateModMenu();
        var language = (ConfigEntry<string>)plugin.Config["0.Language", "Language"];
        language.Value = language.Value == "English" ? "中文" : "English";
        Run(0.5f);
    }

    // A grab object resting on the floor; a valuable when it has a dollar value.
    static PhysGrabObject Item(string name, Vector3 at, bool body, float? dollars)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        if (body) go.AddComponent<Rigidbody>();
        go.AddComponent<PhysGrabObjectImpactDetector>();
        if (dollars != null) go.AddComponent<ValuableObject>().dollarValueCurrent = dollars.Value;
        return go.AddComponent<PhysGrabObject>();
    }

    // Frames of a quarter second, a coarse frame rate that keeps the output short.
    static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.25f) Engine.Step(0.25f);
    }
}
