/*
 * Tests of the Language setting: each test loads the plug-in with a chosen config text through
 * World.Load and sets the Language entry as the menu would. It then checks the config file text,
 * the log output of later frames, or whether the file exists.
 */
using System.IO;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using MenuLib;
using REPOConfig;
using ValdaRex;
using Xunit;

namespace PitSave.Tests
{
    public class LanguageTests
    {
        // As the config menu finds it.
        private static ConfigEntry<string> Language(Plugin plugin)
        {
            // The section keeps the name 0.Language in both languages, so this lookup works before
            // and after a switch.
            return (ConfigEntry<string>)plugin.Config["0.Language", "Language"];
        }

        [Fact]
        public void Switch_rewrites_the_file_under_the_other_names_and_back()
        {
            // Starting from Chinese names with a non-default depth of 7 shows that the value
            // survives each rename.
            Plugin plugin = World.Load("[1.掉坑救回]\n掉坑判定落差 = 7\n");
            Language(plugin).Value = "English";

            string cfg = World.CfgText;
            foreach (string id in Lang.Ids) Assert.Contains("\n" + Lang.Key(id, true) + " = ", cfg);
            Assert.Contains("[1. Pit rescue]", cfg);
            Assert.Contains("Fall depth = 7", cfg);
            // Descriptions and range notes are rewritten along with the section and key names.
            Assert.Contains("## Meters. This far below the recorded safe spot", cfg);
            Assert.Contains("# Acceptable value range: From 1 to 20", cfg);
            Assert.DoesNotContain("掉坑", cfg);
            // The same entry, found under its new names.
            Assert.Same(PluginConfig.FallDepth, plugin.Config["1. Pit rescue", "Fall depth"]);

            Language(plugin).Value = "中文";
            cfg = World.CfgText;
            Assert.Contains("[1.掉坑救回]", cfg);
            Assert.Contains("掉坑判定落差 = 7", cfg);
            Assert.DoesNotContain("Pit rescue", cfg);
            Assert.DoesNotContain("Fall depth", cfg);
        }

        [Fact]
        public void Open_menu_is_closed_and_rebuilt_once_after_the_delay_and_a_closed_one_is_left()
        {
            Plugin plugin = World.Load();
            ConfigMenu.CreateModMenu();
            Language(plugin).Value = "English";

            // One 50 ms frame is too soon for the rebuild. By 0.5 s it has happened exactly once,
            // not once per frame.
            Assert.DoesNotContain("[menu]", World.Run(0.05f));
            string later = World.Run(0.5f);
            Assert.Single(Regex.Matches(later, @"\[menu\] mod menu built"));
            Assert.Equal(1, MenuAPI.pagesAddedOnTop);

            // Once the menu is marked closed, a later switch leaves the menu alone.
            ConfigMenu.hasPopupMenuOpened = false;
            Language(plugin).Value = "中文";
            Assert.DoesNotContain("[menu]", World.Run(0.5f));
        }

        [Fact]
        public void Setting_the_same_language_again_relabels_and_saves_nothing()
        {
            Plugin plugin = World.Load("[0.Language]\nLanguage = English\n");
            // Deleting the file first makes any save visible, since a save would write the file
            // again.
            File.Delete(World.CfgPath);
            Language(plugin).Value = "English";

            Assert.DoesNotContain("switch", World.Run(0.5f));
            Assert.False(File.Exists(World.CfgPath));
        }
    }
}
