// The start: does the host's part (BepInEx loads the plugin, the game builds its UI, the engine
// runs frames) through the stand-in, and prints what came of it.
// Sprites print as their texture's size: the placeholder PNGs are title_logo 64x16,
// button_sprite 24x24, panel_sprite 32x32 and social_sprite 8x8.
using System;
using BepInEx.Bootstrap;
using OldTitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    static class Program
    {
        static void Main()
        {
            Chainloader.LoadPlugin(typeof(OldTitleScreenPlugin));

            SceneManager.LoadScene("Main Menu");
            RectTransform menu = Game.Menu(new TMP_FontAsset { name = "VCR OSD Mono SDF" });
            Engine.RunFrames(30);
            foreach (Button social in menu.Find("Main Menu (1)/LeftSide/OldSocials").GetComponentsInChildren<Button>(true))
                social.onClick.Invoke();
            Print(menu, "");

            SceneManager.LoadScene("Level 1-1");
            RectTransform shop = Game.Shop(new TMP_FontAsset { name = "LiberationSans SDF" });
            Engine.RunFrames(60);
            Transform weapons = shop.Find("Background/Main Panel/Weapons");
            Image fill = weapons.Find("OldFill").GetComponent<Image>();
            ExecuteEvents.PointerEnter(weapons.gameObject);
            Console.WriteLine("Pointer on Weapons: fill " + fill.color);
            ExecuteEvents.PointerExit(weapons.gameObject);
            Console.WriteLine("Pointer off Weapons: fill " + fill.color);
            Print(shop, "");
        }

        /// <summary>One line an object: what hides it, its rect, image, button colours and text.</summary>
        static void Print(Transform t, string indent)
        {
            string line = indent + t.name;
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha == 0f) line += " [hidden]";
            if (t is RectTransform rt)
                line += $" pos {rt.anchoredPosition} size {rt.rect.width}x{rt.rect.height}";
            Image img = t.GetComponent<Image>();
            if (img != null)
                line += " | image " + (img.sprite == null ? "no sprite" : $"sprite {img.sprite.texture.width}x{img.sprite.texture.height}")
                    + $" {img.type}{(img.fillCenter ? "" : " no-centre")} colour {img.color}";
            RawImage raw = t.GetComponent<RawImage>();
            if (raw != null) line += $" | raw image colour {raw.color}";
            Button b = t.GetComponent<Button>();
            if (b != null)
                line += $" | button normal {b.colors.normalColor} highlighted {b.colors.highlightedColor} pressed {b.colors.pressedColor}";
            TMP_Text tm = t.GetComponent<TMP_Text>();
            if (tm != null)
                line += $" | text '{tm.text}' font {tm.font?.name ?? "default"} size {tm.fontSize}"
                    + (tm.enableAutoSizing ? $" auto {tm.fontSizeMin}-{tm.fontSizeMax}" : "") + $" {tm.alignment} margin {tm.margin}";
            Console.WriteLine(line);
            foreach (Transform child in t) Print(child, indent + "  ");
        }
    }
}
