// Stand-ins for two other add-ons that a config menu comes from, not those add-ons: the menu
// library's page stack, kept as a count, and the config menu's popup, which writes a line when built.
using System;

namespace MenuLib
{
    public static class MenuAPI
    {
        // Pages open on top of the game's own menu.
        public static int pagesAddedOnTop;

        public static void CloseAllPagesAddedOnTop() { pagesAddedOnTop = 0; }
    }
}

namespace REPOConfig
{
    public static class ConfigMenu
    {
        public static bool hasPopupMenuOpened;

        // Opens the mod menu as a page on top, labelled from the config as it is now.
        public static void CreateModMenu()
        {
            hasPopupMenuOpened = true;
            MenuLib.MenuAPI.pagesAddedOnTop++;
            Console.WriteLine("[menu] mod menu built, pages on top: " + MenuLib.MenuAPI.pagesAddedOnTop);
        }
    }
}
