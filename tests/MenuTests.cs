/*
 * Checks the title-screen plugin against the game's main menu as it is built. Each test loads a
 * scene, builds the menu with Game.Menu and then advances frames with Engine.RunFrames so the
 * plugin's per-frame work can act, before asserting on transforms, images, fonts and captured
 * output. The loaded scene, the PNGs beside the plugin and Chainloader's manager object are shared
 * by every test, so a test that changes one restores it in a finally block.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Example;
using OldTitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>A menu scene with the game's main menu built; no frame has run yet.</summary>
        static Transform LoadMenu()
        {
            Host.Load("Main Menu");
            return Game.Menu(Host.Font("Menu Font")).Find("Main Menu (1)");
        }

        [Fact]
        public void Awake_MakesSpritesOfThePngs_AndAMissingOneKeepsTheGameLook()
        {
            // One frame is enough for the plugin to restyle the menu.
            Transform menu = LoadMenu();
            Engine.RunFrames(1);
            // The width is read from the PNG's header, so the test follows whatever image ships
            // beside the plugin.
            Assert.Equal(Host.PngWidth("title_logo.png"), menu.Find("LeftSide/Title").GetComponent<Image>().sprite.texture.width);
            Sprite button = menu.Find("LeftSide/Quit").GetComponent<Image>().sprite;
            Assert.Equal(Host.PngWidth("button_sprite.png"), button.texture.width);
            Assert.Equal(new Vector4(10f, 10f, 10f, 10f), button.border);

            // With the logo moved away, a new plugin instance finds only the button PNG when it
            // reads the files.
            string logo = Path.Combine(Host.PluginDir, "title_logo.png");
            File.Move(logo, logo + ".away");
            GameObject second = null;
            try
            {
                // Adding the component runs the plugin's startup on a fresh object, and its log is
                // captured.
                string log = Host.Output(() => second = new GameObject("Second host").AddComponent(typeof(OldTitleScreenPlugin)).gameObject);
                Assert.Contains("Missing file: " + logo, log);
                Assert.Contains("(logo: False, button: True)", log);

                // Deactivating the object that holds the first loaded plugin leaves only the
                // second instance, which has no logo, to act on the new menu.
                Chainloader.ManagerObject.SetActive(false);
                menu = LoadMenu();
                Image title = menu.Find("LeftSide/Title").GetComponent<Image>();
                Sprite gameLogo = title.sprite;
                Engine.RunFrames(1);
                // The title keeps the game's own sprite rather than being emptied.
                Assert.Same(gameLogo, title.sprite);
                Assert.Equal(Image.Type.Sliced, menu.Find("LeftSide/Quit").GetComponent<Image>().type);
            }
            finally
            {
                // The file, the second host and the manager object are restored even if an
                // assertion fails, because later tests rely on all three.
                File.Move(logo + ".away", logo);
                Object.Destroy(second);
                Chainloader.ManagerObject.SetActive(true);
            }
        }

        [Fact]
        public void MainMenu_TakesTheOldLayout_AndKeepsItWhenTheGameMovesAButton()
        {
            Transform menu = LoadMenu();
            Engine.RunFrames(1);
            // These parts of the game's menu are hidden by a CanvasGroup at alpha 0 and are not
            // destroyed.
            foreach (string part in new[] { "V1", "BackgroundSwapper", "Border", "Image", "LeftSide/Text (2)", "LeftSide/Text (3)", "LeftSide/Panel" })
                Assert.Equal(0f, menu.Find(part).GetComponent<CanvasGroup>().alpha);
            var title = (RectTransform)menu.Find("LeftSide/Title");
            // The title sits 80 units below the top of a 1080-high screen: 540 - 80 = 460.
            Assert.Equal(new Vector2(0f, 1080f / 2f - 80f), title.anchoredPosition);
            Assert.Equal(new Vector2(1000f, 120f), title.sizeDelta);
            var quit = (RectTransform)menu.Find("LeftSide/Quit");
            Assert.Equal(new Vector2(0f, -180f), quit.anchoredPosition);
            Assert.Equal(new Vector2(480f, 80f), quit.sizeDelta);
            Assert.Equal(new Color(0f, 0f, 0f, 0.5019608f), quit.GetComponent<Button>().colors.normalColor);
            TMP_Text label = quit.GetComponentInChildren<TMP_Text>(true);
            Assert.Equal((36f, TextAlignmentOptions.Center), (label.fontSize, label.alignment));
            Assert.Equal(new Vector2(0f, -215f), ((RectTransform)menu.Find("LeftSide/Holiday Greetings")).anchoredPosition);

            // Moving the button stands in for the game moving it; after one frame it is back at
            // (0, -180).
            quit.anchoredPosition = new Vector2(300f, 300f);
            Engine.RunFrames(1);
            Assert.Equal(new Vector2(0f, -180f), quit.anchoredPosition);
        }

        [Fact]
        public void Menu_WithoutLeftSide_IsNotTaken()
        {
            Transform menu = LoadMenu();
            // A menu without LeftSide must be left alone, so V1 gets no CanvasGroup.
            Object.Destroy(menu.Find("LeftSide").gameObject);
            Engine.RunFrames(2);
            Assert.Null(menu.Find("V1").GetComponent<CanvasGroup>());
        }

        [Fact]
        public void Socials_ThreeButtonsInTheOptionsFont_OpenTheirAddresses()
        {
            Transform menu = LoadMenu();
            Engine.RunFrames(1);
            Transform socials = menu.Find("LeftSide/OldSocials");
            // Exactly three buttons, in this order.
            Assert.Equal(new[] { "DISCORD", "TWITTER", "YOUTUBE" }, socials.Cast<Transform>().Select(t => t.name));
            TMP_FontAsset optionsFont = menu.Find("LeftSide/Options").GetComponentInChildren<TMP_Text>(true).font;
            // Every social label uses the same font asset as the Options label.
            Assert.All(socials.GetComponentsInChildren<TMP_Text>(true), t => Assert.Same(optionsFont, t.font));
            // Invoking onClick runs the handler and captures what it prints.
            string log = Host.Output(() => socials.Find("YOUTUBE").GetComponent<Button>().onClick.Invoke());
            Assert.StartsWith("Opened https://youtube.com/", log);
        }

        [Fact]
        public void ChapterAndDifficultyScreens_BlurCleared_InfoBackgroundDarkOnlyWhileAnInfoIsOpen()
        {
            Transform canvas = LoadMenu().parent;
            Engine.RunFrames(1);
            RawImage blur = canvas.Find("Chapter Select/Background").GetComponent<RawImage>();
            // The blur is made fully transparent and stops catching pointer events.
            Assert.Equal((0f, false), (blur.color.a, blur.raycastTarget));
            Transform info = canvas.Find("Difficulty Select (1)/Interactables/Prelude Info");
            Assert.Equal(new Color(0f, 0f, 0f, 0.97f), info.GetComponent<Image>().color);
            Image infoBackground = canvas.Find("Difficulty Select (1)/Info Background").GetComponent<Image>();
            Assert.Equal(0.97f, infoBackground.color.a);

            // Closing the info darkens nothing: its background goes back to alpha 0 after one
            // frame.
            info.gameObject.SetActive(false);
            Engine.RunFrames(1);
            Assert.Equal(0f, infoBackground.color.a);
        }

        [Fact]
        public void NewScene_GetsItsSocialsOnce_AndNoShopIsLookedForWhileAMenuIsActive()
        {
            // Loading the menu twice checks that a new scene gets socials added once and not again
            // on later frames.
            LoadMenu();
            Engine.RunFrames(1);
            Transform menu = LoadMenu();
            Engine.RunFrames(1);
            Transform shop = Game.Shop(Host.Font("Shop Font"));
            // During 300 frames with a menu active, the log shows no shop search result and the
            // shop's background gets no sprite.
            string log = Host.Output(() => Engine.RunFrames(300));
            Assert.Single(menu.Find("LeftSide").Cast<Transform>(), t => t.name == "OldSocials");
            Assert.DoesNotContain("Found shop terminal", log);
            Assert.Null(shop.Find("Background").GetComponent<Image>().sprite);

            // In a level scene, the same kind of shop is found within 60 frames and gets its
            // sprite.
            Host.Load("Level 1-1");
            Engine.RunFrames(1);
            shop = Game.Shop(Host.Font("Shop Font"));
            log = Host.Output(() => Engine.RunFrames(60));
            Assert.Contains("Found shop terminal: Shop Canvas", log);
            Assert.NotNull(shop.Find("Background").GetComponent<Image>().sprite);
        }
    }
}
