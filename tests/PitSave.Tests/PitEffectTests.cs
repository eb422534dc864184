/*
 * Tests of the particle effect on a grab object's deathPitEffect: items rest for a second and are
 * then dropped into the pit. The effect must play after the push and stop on a grab, on landing or
 * at its deadline, and it must never start when NativePitEffect is off.
 */
using UnityEngine;
using ValdaRex;
using Xunit;

namespace PitSave.Tests
{
    public class PitEffectTests
    {
        private static bool Lit(PhysGrabObject pgo)
        {
            // A missing effect counts as unlit, the same as a stopped one.
            return pgo.deathPitEffect != null && pgo.deathPitEffect.GetComponent<ParticleSystem>().isPlaying;
        }

        [Fact]
        public void Effect_lights_on_the_fall_and_goes_out_on_pickup_or_landing()
        {
            World.Load();
            PhysGrabObject grabbed = World.Item(new Vector3(0f, 1f, 0f));
            PhysGrabObject landed = World.Item(new Vector3(0f, 1f, 4f));
            World.Run(1f);
            World.Drop(grabbed);
            World.Drop(landed);
            World.Run(0.3f);
            Assert.True(Lit(grabbed));
            Assert.True(Lit(landed));

            // A player in playerGrabbing marks the item as held.
            grabbed.playerGrabbing.Add(new GameObject("Player"));
            World.Land(landed);
            World.Run(0.3f);
            Assert.False(Lit(grabbed));
            Assert.False(Lit(landed));
        }

        [Fact]
        public void Effect_goes_out_at_its_deadline_and_never_lights_when_off()
        {
            World.Load();
            PhysGrabObject down = World.Item(new Vector3(0f, 1f, 0f));
            World.Run(1f);
            // Pushed once; rising at 17 m/s it is not pushed again, so the effect is not renewed.
            World.Drop(down);
            // The effect is still lit 14 s after the drop and out by 15.5 s, so its deadline falls
            // between those times.
            World.Run(14f);
            Assert.True(Lit(down));
            World.Run(1.5f);
            Assert.False(Lit(down));

            PluginConfig.NativePitEffect.Value = false;
            PhysGrabObject dark = World.Item(new Vector3(0f, 1f, 4f));
            World.Run(1f);
            World.Drop(dark);
            World.Run(0.3f);
            Assert.False(Lit(dark));
        }
    }
}
