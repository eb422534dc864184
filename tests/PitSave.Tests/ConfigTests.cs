/*
 * Checks the plug-in's config binding through World. Each test loads it, some over saved cfg text,
 * and then checks two things: the values bound in PluginConfig and the text written to
 * World.CfgText. The text is what the config stub saved, so it holds bound entries and the orphans
 * that nothing claimed.
 */
using System.Linq;
using ValdaRex;
using Xunit;

namespace PitSave.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void Load_binds_every_option_under_chinese_names_with_ranges_and_runs()
        {
            World.Load();
            string ran = World.Run(0.1f);

            string cfg = World.CfgText;
            Assert.Contains("[0.Language]", cfg);
            Assert.Contains("Language = 中文", cfg);
            Assert.Equal(15, Lang.Ids.Length);
            foreach (string id in Lang.Ids)
                Assert.Contains("[" + Lang.Sec(id, false) + "]", cfg);
            Assert.Contains("判定掉坑高度 = -25", cfg);
            Assert.Contains("# Acceptable value range: From -80 to -10", cfg);
            // Lines starting with # (descriptions and ranges) are skipped, so this counts only key
            // lines. That makes 16 in a fresh file, with no leftover sections.
            Assert.Equal(16, cfg.Split('\n').Count(l => !l.StartsWith("#") && l.Contains(" = ")));
            Assert.DoesNotContain("Pit rescue", cfg);
            Assert.Contains("[runner] own Update fired", ran);
        }

        [Fact]
        public void Value_saved_under_english_names_carries_over_and_english_entries_are_purged()
        {
            // Show more is not one of the plug-in's names, so it stays an orphan, and the stub
            // writes it back on every save.
            World.Load("[1. Pit rescue]\nFall depth = 7\nShow more = 1\n[3. Display]\nScreen toast = false\n");

            Assert.Equal(7f, PluginConfig.FallDepth.Value);
            Assert.False(PluginConfig.ShowToast.Value);
            string cfg = World.CfgText;
            Assert.Contains("掉坑判定落差 = 7", cfg);
            // False is capitalised because the config stub writes a bool with Convert.ToString.
            Assert.Contains("救回时屏幕提示 = False", cfg);
            Assert.DoesNotContain("Fall depth", cfg);
            Assert.DoesNotContain("Screen toast", cfg);
            // Not one of PitSave's names: left as it is.
            Assert.Contains("Show more = 1", cfg);
        }

        [Fact]
        public void Old_defaults_migrate_and_other_saved_values_stay()
        {
            // The saved 14 and 1.25 are replaced by 40 and 2 and written back. On the second load,
            // 15 and 1.5 are kept, so only those exact saved values move.
            World.Load("[1.掉坑救回]\n弹回水平速度 = 14\n抬升力度倍率 = 1.25\n");
            Assert.Equal(40f, PluginConfig.BounceSpeed.Value);
            Assert.Equal(2f, PluginConfig.PushRise.Value);
            Assert.Contains("弹回水平速度 = 40", World.CfgText);

            World.Load("[1.掉坑救回]\n弹回水平速度 = 15\n抬升力度倍率 = 1.5\n");
            Assert.Equal(15f, PluginConfig.BounceSpeed.Value);
            Assert.Equal(1.5f, PluginConfig.PushRise.Value);
        }

        [Fact]
        public void Stale_old_invincibility_sections_are_purged()
        {
            World.Load("[2.旧无敌]\n无敌 = true\n[2.旧无敌 v2]\n秒数 = 3\n[9.Other]\nKeep = 1\n");

            string cfg = World.CfgText;
            // This substring check covers both old sections, 2.旧无敌 and 2.旧无敌 v2. The unrelated
            // 9.Other section survives.
            Assert.DoesNotContain("2.旧无敌", cfg);
            Assert.DoesNotContain("秒数", cfg);
            Assert.Contains("[9.Other]", cfg);
        }

        [Fact]
        public void Saved_english_language_binds_english_names()
        {
            // A saved English language switches the names. The value saved under the Chinese key
            // 救回抬高 then moves to Rescue lift.
            World.Load("[0.Language]\nLanguage = English\n[1.掉坑救回]\n救回抬高 = 3\n");

            Assert.True(Lang.IsEnglish);
            Assert.Equal(3f, PluginConfig.LiftY.Value);
            string cfg = World.CfgText;
            Assert.Contains("[1. Pit rescue]", cfg);
            Assert.Contains("Rescue lift = 3", cfg);
            Assert.DoesNotContain("救回抬高", cfg);
        }
    }
}
