// The game's part: builds the main menu and a shop terminal as the game's scenes hold them, so
// that the plugin has its UI to find. The tests build their scenes with it too.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Game
    {
        /// <summary>A UI object with a RectTransform and the given components, under parent.</summary>
        public static RectTransform Node(string name, Transform parent, params Type[] components)
        {
            var rt = (RectTransform)new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray()).transform;
            if (parent != null) rt.SetParent(parent, false);
            return rt;
        }

        public static RectTransform Place(RectTransform rt, float x, float y, float width, float height)
        {
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        /// <summary>Spans the whole parent.</summary>
        public static RectTransform Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return rt;
        }

        public static TextMeshProUGUI Label(Transform parent, string name, string text, TMP_FontAsset font, float size)
        {
            var tm = Stretch(Node(name, parent, typeof(TextMeshProUGUI))).GetComponent<TextMeshProUGUI>();
            tm.text = text;
            tm.font = font;
            tm.fontSize = size;
            return tm;
        }

        public static Image ImageNode(Transform parent, string name, Image.Type type)
        {
            var img = Node(name, parent, typeof(Image)).GetComponent<Image>();
            img.type = type;
            return img;
        }

        public static Button ButtonNode(Transform parent, string name, string text, TMP_FontAsset font, Image.Type type)
        {
            Image img = ImageNode(parent, name, type);
            var b = img.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            Label(img.transform, "Text", text, font, 30f);
            return b;
        }

        /// <summary>
        /// A 1920x1080 canvas holding "Main Menu (1)" with its LeftSide column, and beside it the
        /// chapter and difficulty screens. Returns the canvas.
        /// </summary>
        public static RectTransform Menu(TMP_FontAsset font)
        {
            RectTransform canvas = Place(Node("Canvas", null, typeof(Canvas)), 0f, 0f, 1920f, 1080f);
            RectTransform menu = Stretch(Node("Main Menu (1)", canvas));
            foreach (string part in new[] { "V1", "BackgroundSwapper", "Border", "Image" })
                ImageNode(menu, part, Image.Type.Simple);

            RectTransform left = Place(Node("LeftSide", menu), -560f, 0f, 600f, 1000f);
            Image title = ImageNode(left, "Title", Image.Type.Simple);
            title.sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1),
                new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            Place(title.rectTransform, 0f, 380f, 560f, 160f);
            Label(left, "Text (2)", "Version 1.0", font, 20f);
            Label(left, "Text (3)", "Early access", font, 20f);
            string[] buttons = { "Continue", "Options", "Credits", "Quit" };
            for (int i = 0; i < buttons.Length; i++)
                Place(ButtonNode(left, buttons[i], buttons[i].ToUpperInvariant(), font, Image.Type.Simple)
                    .GetComponent<RectTransform>(), 0f, 150f - 110f * i, 400f, 90f);
            ImageNode(left, "Panel", Image.Type.Sliced);
            Place(Label(left, "Holiday Greetings", "Happy holidays!", font, 24f).rectTransform, 0f, -420f, 400f, 40f);

            Node("Background", Node("Chapter Select", canvas), typeof(RawImage));
            RectTransform difficulty = Node("Difficulty Select (1)", canvas);
            ImageNode(Node("Background", difficulty), "V1", Image.Type.Simple);
            ImageNode(ImageNode(difficulty, "Info Background", Image.Type.Simple).transform, "V1",
                Image.Type.Simple);
            ImageNode(Node("Interactables", difficulty), "Prelude Info", Image.Type.Sliced).color = new Color(0f, 0f, 0f, 0.5f);
            return canvas;
        }

        /// <summary>
        /// A shop terminal's canvas: Background with Title, Money Display and Main Panel. The panel
        /// holds a Title with Logo, Icon and Button 1 beside it, two sliced buttons, a slider with
        /// a long and a short label, and a row with an icon, a Title and a Requirement.
        /// </summary>
        public static RectTransform Shop(TMP_FontAsset font)
        {
            RectTransform canvas = Place(Node("Shop Canvas", null, typeof(Canvas)), 0f, 0f, 1920f, 1080f);
            Transform bg = Stretch(ImageNode(canvas, "Background", Image.Type.Sliced).rectTransform);
            Label(bg, "Title", "Shop", font, 40f);
            Label(bg, "Money Display", "1000P", font, 30f);
            RectTransform panel = Place(ImageNode(bg, "Main Panel", Image.Type.Sliced).rectTransform, 0f, 0f, 800f, 600f);

            Label(panel, "Title", "Terminal", font, 36f);
            Place(ImageNode(panel, "Logo", Image.Type.Simple).rectTransform, 0f, 250f, 300f, 80f);
            ImageNode(panel, "Icon", Image.Type.Simple);
            ImageNode(panel, "Button 1", Image.Type.Sliced);
            Place(ButtonNode(panel, "Weapons", "Weapons", font, Image.Type.Sliced).GetComponent<RectTransform>(), 0f, 120f, 400f, 80f);
            Place(ButtonNode(panel, "Enemies", "Enemies", font, Image.Type.Sliced).GetComponent<RectTransform>(), 0f, 20f, 400f, 80f);

            RectTransform slider = Place(Node("Sensitivity", panel, typeof(Slider)), 0f, -70f, 400f, 60f);
            Label(slider, "Label", "Sensitivity", font, 30f);
            Label(slider, "Value", "50", font, 30f);

            RectTransform row = Place(ImageNode(panel, "Row", Image.Type.Sliced).rectTransform, 0f, -200f, 600f, 60f);
            RectTransform icon = Place(ImageNode(row, "Weapon Icon", Image.Type.Simple).rectTransform, 5f, 0f, 40f, 40f);
            icon.anchorMin = icon.anchorMax = icon.pivot = new Vector2(0f, 0.5f);
            Label(row, "Title", "Revolver", font, 30f).rectTransform.pivot = new Vector2(0.5f, 1f);
            Label(row, "Requirement", "Unlocked", font, 20f);
            return canvas;
        }
    }
}
