/*
 * Tests of the rescue of fallen items: each test loads the plug-in, places items with World.Item
 * and runs a second of frames so their resting spot can be recorded. It then drops them 13 m down
 * and 6 m along +x, runs more frames, and checks velocity, position, the impact detector's
 * destroyDisable flag or the printed output. The cases cover the push and its notice, items that
 * are skipped, teleporting items that have no body, the break guard, a joined client and cleanup
 * of destroyed items.
 */
using UnityEngine;
using ValdaRex;
using Xunit;

namespace PitSave.Tests
{
    public class RescueTests
    {
        [Fact]
        public void Fallen_valuable_is_pushed_toward_its_safe_spot_with_a_notice()
        {
            World.Load();
            PhysGrabObject item = World.Item(new Vector3(0f, 1f, 0f), dollars: 250f);
            World.Run(1f);
            World.Drop(item);
            string ran = World.Run(0.3f);

            // Back along -x at BounceSpeed; up (6 + min(13 m, 10) * 0.25) * PushRise.
            Assert.Equal(-40f, item.rb.velocity.x, 3);
            Assert.Equal(0f, item.rb.velocity.z, 3);
            // 6 + 10 * 0.25 = 8.5, so the expected 17 follows from a PushRise of 2.
            Assert.Equal(17f, item.rb.velocity.y, 3);
            // The notice carries the item's dollar value and is printed as a GUI label.
            Assert.Contains("[gui] PitSave  saved $250 alpha=0.95", ran);

            // Turning the notice off leaves the push unchanged. This item sits at z 8, apart from
            // the first one.
            PluginConfig.ShowToast.Value = false;
            PhysGrabObject quiet = World.Item(new Vector3(0f, 1f, 8f), dollars: 260f);
            World.Run(1f);
            World.Drop(quiet);
            ran = World.Run(0.3f);
            Assert.Equal(17f, quiet.rb.velocity.y, 3);
            Assert.DoesNotContain("saved $260", ran);
        }

        [Fact]
        public void Held_items_plain_grab_objects_and_excluded_enemy_valuables_are_not_pushed()
        {
            World.Load();
            PluginConfig.IncludeEnemyValuable.Value = false;
            PhysGrabObject held = World.Item(new Vector3(0f, 1f, 0f));
            held.playerGrabbing.Add(new GameObject("Player"));
            // A null dollar value leaves out ValuableObject, which makes this a plain grab object.
            PhysGrabObject crate = World.Item(new Vector3(0f, 1f, 4f), dollars: null);
            PhysGrabObject enemy = World.Item(new Vector3(0f, 1f, 8f), dollars: null);
            enemy.gameObject.AddComponent<EnemyValuable>();
            PhysGrabObject[] items = { held, crate, enemy };
            World.Run(1f);
            foreach (PhysGrabObject pgo in items) World.Drop(pgo);
            World.Run(1f);

            // A velocity still exactly -8 after a second means nothing pushed these items.
            foreach (PhysGrabObject pgo in items) Assert.Equal(-8f, pgo.rb.velocity.y);
        }

        [Fact]
        public void Item_without_rigidbody_is_teleported_above_its_safe_spot_or_to_the_truck()
        {
            World.Load();
            new GameObject("Truck").AddComponent<TruckSafetySpawnPoint>().transform.position = new Vector3(0f, 1f, -20f);
            PhysGrabObject statue = World.Item(new Vector3(0f, 1f, 0f), body: false);
            World.Run(1f);
            World.Drop(statue);
            // This item is created already 40 m down with no frames run, so it has no recorded
            // spot and the truck point is used.
            PhysGrabObject neverSafe = World.Item(new Vector3(3f, -40f, 3f), body: false);
            World.Run(0.3f);

            // LiftY 1.5 above the spot.
            Assert.Equal(new Vector3(0f, 2.5f, 0f), statue.transform.position);
            Assert.Equal(new Vector3(0f, 2.5f, -20f), neverSafe.transform.position);
        }

        [Fact]
        public void Break_guard_holds_while_down_and_restores_on_grab_or_after_settling()
        {
            World.Load();
            PhysGrabObject grabbed = World.Item(new Vector3(0f, 1f, 0f));
            PhysGrabObject settled = World.Item(new Vector3(0f, 1f, 4f));
            PhysGrabObject tough = World.Item(new Vector3(0f, 1f, 8f));
            // A flag that was already set before the fall must be kept, not cleared on pickup.
            tough.impactDetector.destroyDisable = true;
            PhysGrabObject[] items = { grabbed, settled, tough };
            World.Run(1f);
            foreach (PhysGrabObject pgo in items) World.Drop(pgo);
            World.Run(0.3f);
            foreach (PhysGrabObject pgo in items) Assert.True(pgo.impactDetector.destroyDisable);

            grabbed.playerGrabbing.Add(new GameObject("Player"));
            tough.playerGrabbing.Add(new GameObject("Player"));
            World.Land(settled);
            World.Run(0.5f);
            Assert.False(grabbed.impactDetector.destroyDisable);
            Assert.True(tough.impactDetector.destroyDisable);
            // The landed item is still guarded half a second after landing.
            Assert.True(settled.impactDetector.destroyDisable);
            // Guarded until 1.2 s after the first scan that finds it settled.
            World.Run(1.5f);
            Assert.False(settled.impactDetector.destroyDisable);
        }

        [Fact]
        public void Joined_client_pushes_nothing()
        {
            World.Load();
            SemiFunc.joinedClient = true;
            // The velocity is set by hand, so an unchanged -8 shows that no push happened.
            PhysGrabObject item = World.Item(new Vector3(0f, -40f, 0f));
            item.rb.velocity = new Vector3(0f, -8f, 0f);
            World.Run(1f);

            Assert.Equal(-8f, item.rb.velocity.y);
        }

        [Fact]
        public void Destroyed_item_is_forgotten_at_the_next_cleanup()
        {
            World.Load();
            PhysGrabObject gone = World.Item(new Vector3(0f, 1f, 0f), dollars: 300f);
            World.Item(new Vector3(0f, 1f, 4f), dollars: 400f);
            World.Run(0.5f);
            Object.Destroy(gone.gameObject);
            // Within 10.5 s the destroyed item is reported once and the live one is not. A second
            // run reports nothing more.
            string ran = World.Run(10.5f);

            Assert.Contains("[gone] $300", ran);
            Assert.DoesNotContain("[gone] $400", ran);
            Assert.DoesNotContain("[gone] $300", World.Run(10.5f));
        }
    }
}
