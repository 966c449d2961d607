// The hatchery's scenes ("EggHatchery", "EggMaker", "Nursery") and the intro video's, as the start builds them.
using UnityEngine;

namespace Play
{
    public static partial class Scenes
    {
        static void BuildEggHatchery()
        {
            var ui = BuildUI();
            Screen<ScreenHatchery>(ui, "ScreenHatchery");
        }

        static void BuildEggMaker()
        {
            var ui = BuildUI();
            Screen<ScreenEggMaker>(ui, "ScreenEggMaker");
        }

        static void BuildNursery()
        {
            var ui = BuildUI();
            Screen<ScreenNursery>(ui, "ScreenNursery");
        }

        static void BuildIntroVideo()
        {
            var ui = BuildUI();
            Screen<ScreenIntroVid>(ui, "ScreenIntroVid");
        }
    }
}
