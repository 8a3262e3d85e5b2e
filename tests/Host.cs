using System;
using System.IO;
using BepInEx.Bootstrap;
using OldTitleScreen;
using TMPro;
using UnityEngine.SceneManagement;

// The stand-in is one world per process, as Unity is, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The host's part: BepInEx loads the plugin once for the run; each test loads a scene of its own.</summary>
    static class Host
    {
        static Host() { Chainloader.LoadPlugin(typeof(OldTitleScreenPlugin)); }

        public static readonly string PluginDir = Path.GetDirectoryName(typeof(OldTitleScreenPlugin).Assembly.Location);

        /// <summary>The game builds the scene's UI after this; sceneLoaded fires with the next frame.</summary>
        public static void Load(string scene) => SceneManager.LoadScene(scene);

        public static TMP_FontAsset Font(string name) => new TMP_FontAsset { name = name };

        /// <summary>The width in the header of a PNG beside the plugin.</summary>
        public static int PngWidth(string file)
        {
            byte[] png = File.ReadAllBytes(Path.Combine(PluginDir, file));
            return png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
        }

        /// <summary>What the plugin's log and the console got while the action ran.</summary>
        public static string Output(Action run)
        {
            TextWriter console = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try { run(); }
            finally { Console.SetOut(console); }
            return captured.ToString();
        }
    }
}
