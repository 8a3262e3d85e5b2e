/*
 * Checks how the plugin restyles a shop terminal in a level scene. LoadShop loads the level,
 * builds a terminal with Game.Shop and returns its Main Panel before any frame has run. Frames are
 * then advanced so the plugin can find the terminal and style it. The tests assert on frame
 * sprites and fills, the fill tint under pointer and selection events, hidden game parts, fonts,
 * label alignment, requirement visibility, and a canvas that is skipped while inactive.
 */
using System.Linq;
using Example;
using OldTitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>A level scene with a shop terminal built; returns its Main Panel, before any frame.</summary>
        static Transform LoadShop(TMP_FontAsset font = null)
        {
            Host.Load("Level 1-1");
            // When no font is given, the shop's texts get a font asset with this name.
            return Game.Shop(font ?? Host.Font("LiberationSans SDF")).Find("Background/Main Panel");
        }

        [Fact]
        public void ShopTerminal_IsFound_AndFramed()
        {
            Transform panel = LoadShop();
            // An extra sliced image carrying a Mask, which the asserts further down expect to get
            // neither a sprite nor a fill.
            Image mask = Game.ImageNode(panel, "Mask", Image.Type.Sliced);
            mask.gameObject.AddComponent<Mask>();
            string log = Host.Output(() => Engine.RunFrames(30));
            Assert.Contains("Found shop terminal: Shop Canvas", log);

            Image frame = panel.GetComponent<Image>();
            Assert.Equal(Host.PngWidth("panel_sprite.png"), frame.sprite.texture.width);
            // Only the border of the sliced frame is drawn. The black OldFill is the panel's first
            // child, and Unity draws earlier siblings first, so the fill sits behind the other
            // children.
            Assert.False(frame.fillCenter);
            Assert.Equal("OldFill", panel.GetChild(0).name);
            Assert.Equal(new Color(0f, 0f, 0f, 1f), panel.GetChild(0).GetComponent<Image>().color);

            Transform weapons = panel.Find("Weapons");
            Assert.Equal(new Color(1f, 0f, 0f, 1f), weapons.GetComponent<Button>().colors.highlightedColor);
            // The tint component on the button keeps a reference to that button's own OldFill
            // image.
            Assert.Same(weapons.Find("OldFill").GetComponent<Image>(), weapons.GetComponent<OldFillTint>().fill);
            Assert.Null(mask.sprite);
            Assert.Null(mask.transform.Find("OldFill"));

            Assert.Equal(0f, panel.Find("Logo").GetComponent<CanvasGroup>().alpha);
            Assert.Equal(0f, panel.Find("Icon").GetComponent<CanvasGroup>().alpha);
            // Single also checks that the menu title is added only once.
            Transform menuTitle = Assert.Single(panel.Cast<Transform>(), t => t.name == "OldMenuTitle");
            Assert.Equal("--MENU--", menuTitle.GetComponent<TMP_Text>().text);

            // The shop's title stays hidden while Money Display is active and is shown one frame
            // after it is deactivated.
            CanvasGroup shopTitle = panel.parent.Find("Title").GetComponent<CanvasGroup>();
            Assert.Equal(0f, shopTitle.alpha);
            panel.parent.Find("Money Display").gameObject.SetActive(false);
            Engine.RunFrames(1);
            Assert.Equal(1f, shopTitle.alpha);
        }

        [Fact]
        public void ShopTexts_TakeTheMenuFont_TitleTaggedOnce_LabelsFit()
        {
            // The menu is built first so that its font is known before the shop, which uses a
            // different font, is styled.
            Host.Load("Main Menu");
            TMP_FontAsset menuFont = Host.Font("Menu Font");
            Game.Menu(menuFont);
            Engine.RunFrames(1);
            TMP_FontAsset shopFont = Host.Font("Shop Font");
            Transform panel = LoadShop(shopFont);
            Engine.RunFrames(120);

            TMP_Text label = panel.Find("Weapons/Text").GetComponent<TMP_Text>();
            Assert.Same(menuFont, label.font);
            // The shop's old font becomes a fallback of the menu font, so glyphs the menu font
            // lacks can still come from it.
            Assert.Contains(shopFont, menuFont.fallbackFontAssetTable);
            Assert.Equal("--Terminal--", panel.Find("Title").GetComponent<TMP_Text>().text);
            // The labels shrink or grow to fit, between 12 and 30.
            Assert.Equal((true, 12f, 30f), (label.enableAutoSizing, label.fontSizeMin, label.fontSizeMax));
            // The row's icon ends 45 units right of the row's left edge, where its Title starts.
            Assert.Equal(45f + 6f, panel.Find("Row/Title").GetComponent<TMP_Text>().margin.x);
        }

        [Fact]
        public void WithoutAMenuFont_TheShopTakesALoadedVcrFont()
        {
            Host.Load("Level 1-1");
            // Destroying every loaded font asset leaves no menu font, so the only one to be found
            // is the VCR font created next.
            foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                Object.Destroy(font);
            TMP_FontAsset vcr = Host.Font("VCR OSD Mono");
            Engine.RunFrames(130); // the search waits two seconds between tries
            Transform panel = LoadShop();
            Engine.RunFrames(1);
            Assert.Same(vcr, panel.Find("Weapons/Text").GetComponent<TMP_Text>().font);
        }

        [Fact]
        public void FillTint_DarkRedWhileHoveredOrSelected_BlackAfterAndWhenDisabled()
        {
            Transform panel = LoadShop();
            Engine.RunFrames(1);
            GameObject weapons = panel.Find("Weapons").gameObject;
            Image fill = weapons.transform.Find("OldFill").GetComponent<Image>();
            Color darkRed = new Color(0.4f, 0f, 0f, 1f), black = new Color(0f, 0f, 0f, 1f);

            // Hovering turns the fill dark red. A selected button stays dark red after the pointer
            // leaves, and deselecting turns it black.
            ExecuteEvents.PointerEnter(weapons);
            Assert.Equal(darkRed, fill.color);
            ExecuteEvents.Select(weapons);
            ExecuteEvents.PointerExit(weapons);
            Assert.Equal(darkRed, fill.color);
            ExecuteEvents.Deselect(weapons);
            Assert.Equal(black, fill.color);

            // Deactivating a hovered button also resets its fill to black.
            ExecuteEvents.PointerEnter(weapons);
            weapons.SetActive(false);
            Assert.Equal(black, fill.color);
        }

        [Fact]
        public void BeforeRender_LongSliderLabelsTopAligned_EmptyOrUnlockedRequirementsHidden()
        {
            Transform panel = LoadShop();
            Engine.RunFrames(1);
            TMP_Text longLabel = panel.Find("Sensitivity/Label").GetComponent<TMP_Text>();
            TMP_Text shortLabel = panel.Find("Sensitivity/Value").GetComponent<TMP_Text>();
            // The game's values are put back: Center alignment and no margin. After one frame the
            // long label is top-aligned with a top margin of 10, while the short label keeps
            // Center.
            longLabel.alignment = shortLabel.alignment = TextAlignmentOptions.Center;
            longLabel.margin = new Vector4();
            Engine.RunFrames(1);
            Assert.Equal((TextAlignmentOptions.Top, 10f), (longLabel.alignment, longLabel.margin.y));
            Assert.Equal(TextAlignmentOptions.Center, shortLabel.alignment);

            TMP_Text requirement = panel.Find("Row/Requirement").GetComponent<TMP_Text>();
            var rowTitle = (RectTransform)panel.Find("Row/Title");
            // An empty requirement is hidden with alpha 0, and the row's title is centred
            // vertically in its place.
            Assert.Equal(0f, requirement.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(0.5f, rowTitle.pivot.y);
            Assert.Equal(TextAlignmentOptions.MidlineLeft, rowTitle.GetComponent<TMP_Text>().alignment);
            // Giving the requirement text shows it after one frame, and emptying it hides it
            // again.
            requirement.text = "Needs 5000P";
            Engine.RunFrames(1);
            Assert.Equal(1f, requirement.GetComponent<CanvasGroup>().alpha);
            requirement.text = "";
            Engine.RunFrames(1);
            Assert.Equal(0f, requirement.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void HiddenShopCanvas_IsSkipped_UntilShownAgain()
        {
            Transform panel = LoadShop();
            Engine.RunFrames(1);
            // The shop canvas is the panel's grandparent, above Background.
            GameObject canvas = panel.parent.parent.gameObject;
            canvas.SetActive(false);
            // A panel added while the canvas is inactive gets no sprite over 60 frames, then gets
            // one within a frame of the canvas being shown.
            Image late = Game.ImageNode(panel, "Late Panel", Image.Type.Sliced);
            Engine.RunFrames(60);
            Assert.Null(late.sprite);
            canvas.SetActive(true);
            Engine.RunFrames(1);
            Assert.NotNull(late.sprite);
        }
    }
}
