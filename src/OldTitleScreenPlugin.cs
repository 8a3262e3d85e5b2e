/*
 * Restyles the main menu and the shop terminals by polling the live UI every frame instead of
 * changing game code. Awake loads four sprites from PNG files next to the plugin assembly.
 * LateUpdate first runs ShopPass on every known shop canvas. It then finds the "Main Menu (1)"
 * root once per scene and calls Apply every frame after that, so positions, colours and hidden
 * parts are set again even if the game resets them. Shop images and texts are tracked in
 * instance-ID sets so that each one gets its one-time styling only once. OnSceneLoaded clears all
 * per-scene state, and OnWillRenderCanvases corrects slider and requirement labels just before
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace OldTitleScreen
{
    /// <summary>
    /// BepInEx creates one instance of this component on its host object; Unity then calls Awake
    /// once, LateUpdate every frame, and the scene-load and render handlers hooked up in Awake.
    /// </summary>
    [BepInPlugin("local.ultrakill.oldtitlescreen", "Old Title Screen", "1.16.0")]
    public class OldTitleScreenPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Each sprite stays null when its PNG is missing or fails to load, and every use below
        /// checks for null first, so a missing file only leaves that part with the game's own look.
        /// </summary>
        Sprite logoSprite;
        Sprite buttonSprite;
        Sprite panelSprite;
        Sprite socialSprite;
        GameObject oldSocials;

        /// <summary>
        /// Root RectTransforms of the canvases recognised as shops; entries whose objects were
        /// destroyed are removed in ShopPass.
        /// </summary>
        readonly List<RectTransform> shopCanvases = new List<RectTransform>();
        /// <summary>
        /// Instance IDs of shop images already examined, whether or not they were changed, so each
        /// image is looked at only once per scene.
        /// </summary>
        readonly HashSet<int> styledImages = new HashSet<int>();
        /// <summary>
        /// Instance IDs of shop texts already seen; the first sighting decides the font swap and
        /// sizing, and later visits happen only on full passes.
        /// </summary>
        readonly HashSet<int> styledTexts = new HashSet<int>();
        /// <summary>
        /// Per-canvas value for ShopPass: -1 marks a canvas last seen inactive, and 90 is written
        /// whenever it is processed while active.
        /// </summary>
        readonly Dictionary<RectTransform, int> shopBurst = new Dictionary<RectTransform, int>();
        /// <summary>
        /// Buttons whose colour block was already written by StyleButton, so the colours are set
        /// once and not every frame.
        /// </summary>
        readonly HashSet<int> styledButtons = new HashSet<int>();
        /// <summary>
        /// The list is iterated before each render; the matching ID set keeps a label from being
        /// added twice.
        /// </summary>
        readonly List<TMP_Text> sliderTexts = new List<TMP_Text>();
        readonly HashSet<int> sliderIds = new HashSet<int>();
        readonly List<TMP_Text> requirementTexts = new List<TMP_Text>();
        readonly HashSet<int> requirementIds = new HashSet<int>();
        /// <summary>
        /// Full shop passes, which also revisit texts styled before, run at most every 0.5 seconds
        /// of unscaled time.
        /// </summary>
        float nextShopRestyle = 0f;
        /// <summary>
        /// Font shared by the shop labels; it comes from the Options button label in BuildSocials
        /// or from a name search in RestyleShop.
        /// </summary>
        TMP_FontAsset menuFont;
        /// <summary>
        /// The first shop scan is due 2 seconds of unscaled time after start; OnSceneLoaded moves
        /// it to 0.4 seconds after each scene load.
        /// </summary>
        float shopScanAt = 2f;
        /// <summary>
        /// Counts scan rounds since the last scene load: rounds 0 to 3 are spaced 0.5 seconds
        /// apart, and later rounds 3 seconds apart.
        /// </summary>
        int scanRounds = 0;
        float nextFontSearch;
        const float SliderLabelTopMargin = 10f;

        /// <summary>
        /// Main menu root; null means it has not been found in the current scene yet, and
        /// LateUpdate keeps searching while it is null.
        /// </summary>
        RectTransform root;
        float nextApply = 0f;
        /// <summary>
        /// Earliest unscaled time for the next menu search; 0 means search on the next frame.
        /// </summary>
        float nextSearch = 0f;
        string lastScene;
        /// <summary>
        /// Counts menu searches; it throttles the "not found" log and, after 600 searches in a menu
        /// scene, slows searching to every 0.25 seconds.
        /// </summary>
        int searches;
        /// <summary>
        /// One-shot log flags; loggedError is shared by the shop pass and Apply, so only the first
        /// error of either one is logged.
        /// </summary>
        bool loggedApplied;
        bool loggedError;

        void Awake()
        {
            // Keep the plugin's host object alive and hidden across scene loads.
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            // Unity calls are still made on this object after scene loads, so the per-frame
            // polling continues in every scene.
            DontDestroyOnLoad(gameObject);

            // OnSceneLoaded resets the per-scene state before LateUpdate searches the new scene.
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Slider and requirement labels are corrected right before the
            // canvases are rendered.
            Canvas.willRenderCanvases += OnWillRenderCanvases;

            // Info.Location is the plugin assembly's path, so the four PNG files are read from the
            // same folder.
            string dir = Path.GetDirectoryName(Info.Location);
            // Point filtering keeps the pixel-art logo sharp when it is scaled; the sprite has no
            // border and 100 pixels per unit.
            Texture2D logoTex = LoadTexture(Path.Combine(dir, "title_logo.png"), FilterMode.Point);
            if (logoTex != null)
                logoSprite = Sprite.Create(logoTex, new Rect(0, 0, logoTex.width, logoTex.height),
                    new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);

            // The 10-pixel border on each side drives nine-slicing. At 200 pixels per unit against
            // a canvas reference of 100, the corners are drawn 5 units wide, so the frame stays
            // the same however large the button is.
            Texture2D buttonTex = LoadTexture(Path.Combine(dir, "button_sprite.png"), FilterMode.Bilinear);
            if (buttonTex != null)
                buttonSprite = Sprite.Create(buttonTex, new Rect(0, 0, buttonTex.width, buttonTex.height),
                    new Vector2(0.5f, 0.5f), 200f, 0, SpriteMeshType.FullRect,
                    new Vector4(10, 10, 10, 10));

            Texture2D panelTex = LoadTexture(Path.Combine(dir, "panel_sprite.png"), FilterMode.Bilinear);
            if (panelTex != null)
                panelSprite = Sprite.Create(panelTex, new Rect(0, 0, panelTex.width, panelTex.height),
                    new Vector2(0.5f, 0.5f), 200f, 0, SpriteMeshType.FullRect,
                    new Vector4(10, 10, 10, 10));

            // The social frame uses a 2-pixel slice border and point filtering, so its thin
            // outline stays crisp at any width.
            Texture2D socialTex = LoadTexture(Path.Combine(dir, "social_sprite.png"), FilterMode.Point);
            if (socialTex != null)
                socialSprite = Sprite.Create(socialTex, new Rect(0, 0, socialTex.width, socialTex.height),
                    new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                    new Vector4(2, 2, 2, 2));

            Logger.LogInfo("Old Title Screen loaded (logo: " + (logoSprite != null)
                + ", button: " + (buttonSprite != null) + ")");
        }

        /// <summary>
        /// Returns null when the file is missing or reading it throws, after logging a warning or
        /// an error; callers then skip creating that sprite.
        /// </summary>
        Texture2D LoadTexture(string path, FilterMode filter)
        {
            try
            {
                if (!File.Exists(path))
                {
                    Logger.LogWarning("Missing file: " + path);
                    return null;
                }
                // The 2x2 size is only a starting point: LoadImage replaces the size and pixels
                // with those of the decoded PNG, and false here means no mipmaps.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                tex.LoadImage(File.ReadAllBytes(path));
                tex.filterMode = filter;
                // Clamp keeps bilinear sampling at the edges from blending in pixels from the
                // opposite side, which would show as a seam on sliced borders.
                tex.wrapMode = TextureWrapMode.Clamp;
                return tex;
            }
            catch (Exception e)
            {
                Logger.LogError("Failed to load " + path + ": " + e);
                return null;
            }
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Find the new scene's menu again, and rebuild the per-scene lists
            // right away instead of waiting for the next poll.
            root = null;
            nextSearch = 0f;
            // Instance IDs belong to objects of the scene that was just left, so every styled and
            // registered set is emptied and the new scene's objects are styled again.
            styledButtons.Clear();
            shopCanvases.Clear();
            styledImages.Clear();
            styledTexts.Clear();
            requirementTexts.Clear();
            sliderTexts.Clear();
            sliderIds.Clear();
            requirementIds.Clear();
            // With no socials object set, Apply builds the social buttons again under the new
            // scene's menu.
            oldSocials = null;
            shopBurst.Clear();
            scanRounds = 0;
            // An early scan lets shops in the new scene be styled on the next frame; a failure
            // here is only logged as a warning and the timed rescans still follow.
            try { ScanShops(); }
            catch (Exception e) { Logger.LogWarning("Early shop scan failed: " + e.Message); }
            // With scanRounds back at 0, the rescans after this one run at 0.5-second intervals
            // four times before slowing to 3 seconds.
            shopScanAt = Time.unscaledTime + 0.4f;
        }

        // Every frame: restyle the known shop canvases, then look for the main
        // menu if it has not been found yet and apply the old layout to it.
        void LateUpdate()
        {
            // Unscaled time keeps the timers running while the game's time scale is 0, for example
            // while paused.
            float now = Time.unscaledTime;
            // The shop pass has its own try block, so a shop error never stops the menu search and
            // Apply below.
            try { ShopPass(now); }
            catch (Exception e)
            {
                if (!loggedError) { Logger.LogError("Shop pass failed: " + e); loggedError = true; }
            }

            // Unity reports a destroyed object as equal to null, so a menu destroyed during play
            // also starts a new search.
            if (root == null)
            {
                string sceneName = SceneManager.GetActiveScene().name ?? "";
                // A scene counts as a menu when its name contains "menu" in any letter case.
                bool isMenu = sceneName.IndexOf("menu", StringComparison.OrdinalIgnoreCase) >= 0;
                if (now < nextSearch) return;
                // In the menu, keep scanning so a late menu is still found.
                nextSearch = isMenu ? 0f : now + 1f;
                if (isMenu && searches > 600) nextSearch = now + 0.25f;
                searches++;

                // The scene name is logged only when it changes, not on every search.
                if (sceneName != lastScene)
                {
                    Logger.LogInfo("Active scene: '" + sceneName + "'");
                    lastScene = sceneName;
                }

                int sceneCanvases = 0;
                // FindObjectsOfTypeAll also returns inactive canvases and loaded prefab assets;
                // the scene validity check below drops those that are not part of a loaded scene.
                foreach (Canvas cv in Resources.FindObjectsOfTypeAll<Canvas>())
                {
                    if (!cv.gameObject.scene.IsValid()) continue;
                    sceneCanvases++;
                    // Transform.Find with a plain name only looks at direct children of the
                    // canvas.
                    Transform mm = cv.transform.Find("Main Menu (1)");
                    if (mm == null) continue;
                    RectTransform r = mm as RectTransform;
                    // The LeftSide child is required both to accept the match and for Apply to
                    // position anything.
                    if (r == null || r.Find("LeftSide") == null) continue;
                    root = r;
                    // Resetting the flag makes the "applied" message appear once for each menu
                    // found.
                    loggedApplied = false;
                    Logger.LogInfo("Found main menu in scene '" + sceneName + "'");
                    break;
                }
                if (root == null)
                {
                    // Logs the first five failed searches and then every 30th, so a missing menu
                    // does not flood the log.
                    if (searches <= 5 || searches % 30 == 0)
                        Logger.LogInfo("Main menu not found yet (scene '" + sceneName + "', canvases: "
                            + sceneCanvases + ")");
                    return;
                }
            }
            try
            {
                // Apply runs on every frame once the menu is known, which undoes any layout or
                // colour the game resets; SetRect writes only changed values, so repeating it does
                // not dirty the layout.
                Apply();
                if (!loggedApplied)
                {
                    Logger.LogInfo("Old title screen layout applied.");
                    loggedApplied = true;
                }
            }
            catch (Exception e)
            {
                if (!loggedError) { Logger.LogError("Apply failed: " + e); loggedError = true; }
            }
        }

        void Apply()
        {
            // Hide leaves these objects active and only makes them invisible and unclickable, so
            // the game's own scripts on them keep running.
            Hide(root, "V1");
            Hide(root, "BackgroundSwapper");
            Hide(root, "Border");
            Hide(root, "Image");

            RectTransform left = root.Find("LeftSide") as RectTransform;
            if (left == null) return;
            Hide(left, "Text (3)");
            Hide(left, "Text (2)");

            // ---- Center sprite group ----
            SetRect(left, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 100, 100);

            // Logo near the top of the main menu
            float centerY = root.rect.height > 1f ? root.rect.height * 0.5f : 540f; // fallback
            RectTransform title = left.Find("Title") as RectTransform;
            if (title != null)
            {
                SetRect(title, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 1f, 0, centerY - 80, 1000, 120);
                title.localScale = Vector3.one;
                Image img = title.GetComponent<Image>();
                if (img != null)
                {
                    if (logoSprite != null) img.sprite = logoSprite;
                    // A simple image with preserveAspect fits the logo inside the 1000x120 box
                    // without stretching it.
                    img.type = Image.Type.Simple;
                    img.preserveAspect = true;
                    img.color = Color.white;
                }
            }

            // ---- Buttons: placed with anchored offsets in a centered column ----
            StyleButton(left, "Continue", 60f);
            StyleButton(left, "Options", -20f);
            StyleButton(left, "Credits", -100f);
            StyleButton(left, "Quit", -180f);

            // The old menu has no framed panel behind the buttons.
            Hide(left, "Panel");

            // ---- Socials, old-style sprites ----
            if (oldSocials == null)
                BuildSocials(left);

            // ---- Blur off, info panel opaque, bright version label ----
            Transform menuCanvas = root.parent;
            // The menu's parent holds the sibling screens; all paths below are looked up from
            // there.
            if (menuCanvas != null)
            {
                Transform blur = menuCanvas.Find("Chapter Select/Background");
                if (blur != null)
                    foreach (RawImage raw in blur.GetComponentsInChildren<RawImage>(true))
                    {
                        Color bc = raw.color;
                        // Images that are already clear are skipped; the others get alpha 0 and
                        // stop catching raycasts, so the invisible blur never swallows clicks.
                        if (bc.a <= 0f) continue;
                        raw.color = new Color(1f, 1f, 1f, 0f);
                        raw.raycastTarget = false;
                    }

                Hide(menuCanvas, "Difficulty Select (1)/Background/V1");
                Hide(menuCanvas, "Difficulty Select (1)/Info Background/V1");
                Transform interactables = menuCanvas.Find("Difficulty Select (1)/Interactables");
                // Every info panel is made nearly opaque; the shared info
                // background is only darkened while one of them is open.
                bool levelInfoOpen = false;
                if (interactables != null)
                    foreach (Transform t in interactables)
                        if (t.name.EndsWith(" Info"))
                        {
                            // activeSelf is this panel's own flag, so a panel inside an inactive
                            // parent still counts as open here.
                            if (t.gameObject.activeSelf) levelInfoOpen = true;
                            Image img = t.GetComponent<Image>();
                            // Only alphas below 0.97 are raised, so panels that are already dark
                            // enough are not written every frame.
                            if (img != null && img.color.a < 0.97f)
                                img.color = new Color(0f, 0f, 0f, 0.97f);
                        }
                Transform infoBg = menuCanvas.Find("Difficulty Select (1)/Info Background");
                if (infoBg != null)
                {
                    Image img = infoBg.GetComponent<Image>();
                    // The 0.01 tolerance keeps the colour from being rewritten on each frame once
                    // it has reached its target.
                    float target = levelInfoOpen ? 0.97f : 0f;
                    if (img != null && Mathf.Abs(img.color.a - target) > 0.01f)
                        img.color = new Color(0f, 0f, 0f, target);
                }
            }

            // ---- Holiday greeting, placed below the menu buttons ----
            RectTransform greeting = left.Find("Holiday Greetings") as RectTransform;
            if (greeting != null)
            {
                // The greeting is centred 215 units below LeftSide's centre, which is just above
                // the Quit button's bottom edge at -220.
                SetRect(greeting, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0, -215f, 100f, 100f);
            }
        }

        /// <summary>
        /// Places one direct child of parent as a 480x80 button centred at (0, y) and gives it the
        /// sliced sprite, colours and label; a missing child is ignored.
        /// </summary>
        void StyleButton(RectTransform parent, string name, float y)
        {
            RectTransform b = parent.Find(name) as RectTransform;
            if (b == null) return;
            SetRect(b, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0, y, 480f, 80f);
            b.localScale = Vector3.one;

            Image img = b.GetComponent<Image>();
            if (img != null)
            {
                // With the sliced 10-pixel border, the corners keep their size while the button
                // stretches to 480x80; without the sprite only the colour and layout are changed.
                if (buttonSprite != null)
                {
                    img.sprite = buttonSprite;
                    img.type = Image.Type.Sliced;
                    img.fillCenter = true;
                }
                // The image stays white because the button's colour block multiplies the target
                // graphic's colour, so the block alone decides each state's tint.
                img.color = Color.white;
            }

            // Match the old game: colour tint on highlight (fade duration 0.1),
            // label centered inside the button
            Button btn = b.GetComponent<Button>();
            // HashSet.Add returns false for a button already styled, so the colour block is
            // written once per button per scene, even though Apply calls this every frame.
            if (btn != null && styledButtons.Add(btn.GetInstanceID()))
            {
                ColorBlock cb = btn.colors;
                // In the normal state the button is drawn black at half alpha (128/255), on hover
                // white at half alpha, and solid red while pressed.
                cb.normalColor      = new Color(0f, 0f, 0f, 0.5019608f);
                cb.highlightedColor = new Color(1.0f, 1f, 1f, 0.5019608f);
                cb.pressedColor     = new Color(1f, 0f, 0f, 1f);
                cb.selectedColor    = new Color(0.509434f, 0.509434f, 0.509434f,  1f);
                cb.disabledColor    = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f);
                cb.colorMultiplier  = 1f;
                cb.fadeDuration     = 0.1f;
                btn.colors = cb;
            }

            // Passing true also finds a label on an inactive child.
            TMP_Text label = b.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.enableAutoSizing = false;
                label.fontSize = 36f;
                label.alignment = TextAlignmentOptions.Center;
                // The colour is written only when it differs, so the per-frame call does not mark
                // the text dirty every time.
                if (label.color != Color.white) label.color = Color.white;
                RectTransform lrt = label.rectTransform;
                // The label is stretched over the whole button with zero offsets, so its centred
                // text sits in the middle of the 480x80 box.
                SetRect(lrt, 0f, 0f, 1f, 1f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }

        void BuildSocials(RectTransform left)
        {
            // reuse game's font from Options button
            TMP_Text refLabel = null;
            // Fonts come from the Options label; without one the new social labels fall back to
            // TextMeshPro's default font, and menuFont is left for the shop's own font search.
            Transform opt = left.Find("Options");
            if (opt != null)
                refLabel = opt.GetComponentInChildren<TMP_Text>(true);
            if (refLabel != null) menuFont = refLabel.font; // store for Shop UI

            // The 480x52 container lines up with the button column and is centred 275 units below
            // the middle.
            GameObject go = new GameObject("OldSocials", typeof(RectTransform));
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(left, false);
            SetRect(r, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0, -275f, 480f, 52f);
            r.localScale = Vector3.one;

            // Anchors and pivots at x 0, 0.5 and 1 put the three 150-wide buttons flush left,
            // centred and flush right, leaving (480 - 450) / 2 = 15 units between each pair.
            MakeSocial(r, refLabel, "DISCORD", "https://discord.com/invite/newblood",
                new Color(0.4470588f, 0.5372549f, 0.8549019f), 0f);
            MakeSocial(r, refLabel, "TWITTER", "https://twitter.com/ULTRAKILLGame",
                new Color(0.1137255f, 0.6313726f, 0.9529412f), 0.5f);
            MakeSocial(r, refLabel, "YOUTUBE", "https://youtube.com/c/Hakita",
                new Color(1f, 0f, 0f), 1f);
            // Set after all three buttons exist; Apply only calls BuildSocials again while this is
            // null.
            oldSocials = go;
        }

        void MakeSocial(RectTransform parent, TMP_Text refLabel, string label, string url, Color tint, float x)
        {
            GameObject go = new GameObject(label, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            // Anchor and pivot share the same x, so that fraction of the parent's width is where
            // the button's matching edge or centre sits.
            SetRect(r, x, 0.5f, x, 0.5f, x, 0.5f, 0f, 0f, 150f, 52f);

            Image img = go.GetComponent<Image>();
            if (socialSprite != null) img.sprite = socialSprite;
            img.type = Image.Type.Sliced;
            // Without its centre, only the sliced outline is drawn, in the given tint.
            img.fillCenter = false;
            img.color = tint;

            Button btn = go.GetComponent<Button>();
            btn.targetGraphic = img;
            ColorBlock cb = btn.colors;
            // The colour block multiplies the image's tint: white keeps it as set, and hover or
            // selection darken it to about 51%.
            cb.normalColor = Color.white;
            cb.highlightedColor = new Color(0.509434f, 0.509434f, 0.509434f, 1f);
            cb.pressedColor = new Color(1f, 0f, 0f, 1f);
            cb.selectedColor = new Color(0.509434f, 0.509434f, 0.509434f, 1f);
            cb.fadeDuration = 0.1f;
            btn.colors = cb;
            // Each listener captures its own url parameter, so each button opens the address it
            // was built with.
            btn.onClick.AddListener(delegate {
                Application.OpenURL(url);
            });

            GameObject t = new GameObject("Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            RectTransform rt = t.GetComponent<RectTransform>();
            rt.SetParent(r, false);
            // The label is stretched over the whole button so centred text sits in the middle of
            // the frame.
            SetRect(rt, 0f, 0f, 1f, 1f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            TextMeshProUGUI tm = t.GetComponent<TextMeshProUGUI>();
            if (refLabel != null)
            {
                tm.font = refLabel.font;
                if (refLabel.fontSharedMaterial != null) tm.fontSharedMaterial = refLabel.fontSharedMaterial;
            }
            tm.text = label;
            tm.fontSize = 20;
            tm.enableAutoSizing = false;
            tm.alignment = TextAlignmentOptions.Center; // center text inside button
            tm.color = Color.white;
            // The label ignores raycasts, so clicks on the text reach the button's image.
            tm.raycastTarget = false;
        }

        // ---- Shop UI -------------------------------------------------------
        // Periodically rescan for shop canvases and restyle every active one.
        void ShopPass(float now)
        {
            // Shop scans are skipped while a menu scene is active.
            // Example: a scene named "MainMenu" counts as a menu, so no new shop canvases are
            // looked for while it is active; canvases found earlier are still restyled.
            string sceneName = SceneManager.GetActiveScene().name ?? "";
            bool isMenu = sceneName.IndexOf("menu", StringComparison.OrdinalIgnoreCase) >= 0;
            // A handful of early rescans cover scenes that build their UI late;
            // after that the scan slows down.
            if (now >= shopScanAt)
            {
                // The round counter grows even in menu scenes, so a menu scene also uses up the
                // four quick rounds.
                shopScanAt = now + (scanRounds < 4 ? 0.5f : 3f);
                scanRounds++;
                if (!isMenu) ScanShops();
            }
            // On these ticks RestyleShop also revisits texts styled before; in between it only
            // picks up new images and texts.
            bool restyle = now >= nextShopRestyle;
            if (restyle) nextShopRestyle = now + 0.5f;
            // Counting down lets destroyed entries be removed in place without skipping the next
            // item.
            for (int i = shopCanvases.Count - 1; i >= 0; i--)
            {
                RectTransform rt = shopCanvases[i];
                // Destroyed canvases compare equal to null and are dropped from the list.
                if (rt == null) { shopCanvases.RemoveAt(i); continue; }
                int burst;
                if (!shopBurst.TryGetValue(rt, out burst)) burst = 90;
                if (!rt.gameObject.activeInHierarchy)
                {
                    // Hidden canvases are skipped until they are shown again.
                    shopBurst[rt] = -1;
                    continue;
                }
                if (burst < 0) burst = 90; // first activation: run the full pass
                Transform bg = rt.Find("Background");
                if (bg != null)
                {
                    Transform title = bg.Find("Title");
                    Transform money = bg.Find("Money Display");
                    // The shop's own Title is hidden while the money display is
                    // visible and shown otherwise.
                    if (title != null)
                    {
                        // The terminal view is taken to be showing while the money display is
                        // active anywhere up its hierarchy.
                        bool terminalView = money != null && money.gameObject.activeInHierarchy;
                        CanvasGroup g = title.GetComponent<CanvasGroup>();
                        // The canvas group is added on first use and reused after that; only its
                        // alpha is changed, so the title keeps taking raycasts.
                        if (g == null) g = title.gameObject.AddComponent<CanvasGroup>();
                        g.alpha = terminalView ? 0f : 1f;
                    }
                }
                // Runs every frame for each active canvas; the ID sets keep the work per frame to
                // newly appeared images and texts, except on full ticks.
                RestyleShop(rt, restyle);
                shopBurst[rt] = burst;
            }
        }

        /// <summary>
        /// Adds each canvas in a loaded scene whose Background child has both Title and Main Panel
        /// children; the Contains check keeps repeated scans from adding a canvas twice.
        /// </summary>
        void ScanShops()
        {
            foreach (Canvas cv in Resources.FindObjectsOfTypeAll<Canvas>())
            {
                if (cv == null || !cv.gameObject.scene.IsValid()) continue;
                // A shop is any canvas that carries the shop's own hierarchy -
                // a Background with both a Title and a Main Panel.
                Transform bg = cv.transform.Find("Background");
                if (bg == null || bg.Find("Title") == null || bg.Find("Main Panel") == null) continue;
                RectTransform rt = cv.transform as RectTransform;
                if (rt != null && !shopCanvases.Contains(rt))
                {
                    shopCanvases.Add(rt);
                    Logger.LogInfo("Found shop terminal: " + rt.name);
                }
            }
        }

        // Make one image fully transparent, keeping its colour
        static void ClearImage(Transform t)
        {
            if (t == null) return;
            Image im = t.GetComponent<Image>();
            if (im != null)
            {
                Color c = im.color;
                if (c.a > 0f) im.color = new Color(c.r, c.g, c.b, 0f);
            }
        }

        // Black-and-white system: just a black fill under the sprite's transparent
        // middle, so the bevel stays white and the middle reads solid black.
        // ignoreGroups: the fill ignores parent canvas groups, stays opaque
        // and never blocks clicks.
        void AddFill(RectTransform parent, float inset, float alpha, bool ignoreGroups = false)
        {
            GameObject go = new GameObject("OldFill",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(LayoutElement));
            // ignoreLayout keeps a parent layout group from placing the fill as one more row or
            // column.
            go.GetComponent<LayoutElement>().ignoreLayout = true;
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.pivot = new Vector2(0.5f, 0.5f);
            r.offsetMin = new Vector2(inset, inset);
            r.offsetMax = new Vector2(-inset, -inset);
            Image img = go.GetComponent<Image>();
            // The fill reuses the button sprite, so its sliced corners follow the same shape as
            // the frame.
            if (buttonSprite != null) img.sprite = buttonSprite;
            img.type = Image.Type.Sliced;
            img.color = new Color(0f, 0f, 0f, alpha);
            // The fill never takes clicks, so buttons it sits on stay clickable.
            img.raycastTarget = false;
            if (ignoreGroups)
            {
                CanvasGroup g = go.AddComponent<CanvasGroup>();
                g.ignoreParentGroups = true;
                g.alpha = 1f;
                g.blocksRaycasts = false;
                g.interactable = false;
            }
            r.SetAsFirstSibling();
        }

        // The terminal's Logo, Icon and chrome buttons are decorations that
        // get hidden instead of styled.
        static bool IsChrome(Transform t)
        {
            string n = t.name;
            if (n == "Logo") return true;
            if (n == "Icon" || n == "Button 1" || n == "Button 2" || n == "Button 3"
                || n == "Top Button 1" || n == "Top Button 2" || n == "Top Button 3")
            {
                // Only when they sit next to a title or menu title
                Transform p = t.parent;
                return p != null && (p.Find("Title") != null || p.Find("Menu Title") != null);
            }
            return false;
        }

        // Restyle a shop canvas's Background: every sliced image becomes the
        // framed panel with a black fill, buttons get a red hover colour block,
        // and every label gets the menu font. 'full' also revisits texts that
        // were already styled.
        void RestyleShop(RectTransform canvasRt, bool full)
        {
            Transform bg = canvasRt.Find("Background");
            // Without the panel sprite the whole restyle, texts included, is skipped for this
            // canvas.
            if (bg == null || panelSprite == null) return;

            // Passing true includes inactive panels, so they are styled before the game first
            // shows them.
            foreach (Image m in bg.GetComponentsInChildren<Image>(true))
            {
                if (m == null) continue;
                int id = m.GetInstanceID();
                if (styledImages.Contains(id)) continue; // each image is looked at once
                Transform mt = m.transform;
                // Fills added by AddFill are marked as seen, so they are never turned into frames
                // themselves.
                if (mt.name == "OldFill") { styledImages.Add(id); continue; }

                if (IsChrome(mt))
                {
                    // first sighting only: hiding again would clobber the game's fade
                    styledImages.Add(id);
                    CanvasGroup cg = mt.GetComponent<CanvasGroup>();
                    if (cg == null) cg = mt.gameObject.AddComponent<CanvasGroup>();
                    cg.alpha = 0f;
                    cg.blocksRaycasts = false;
                    // The OldMenuTitle check keeps a second replacement title from being made
                    // under the same parent.
                    if (mt.name == "Logo" && mt.parent != null && mt.parent.Find("OldMenuTitle") == null)
                        MakeMenuTitle(mt as RectTransform);
                    continue;
                }

                // Only sliced images are reframed; simple and filled images such as icons are
                // marked as seen and left alone.
                if (m.type != Image.Type.Sliced) { styledImages.Add(id); continue; }
                styledImages.Add(id);

                // Masks are left as they are.
                if (m.GetComponent<Mask>() != null || m.GetComponent<RectMask2D>() != null) continue;

                m.sprite = panelSprite;
                m.type = Image.Type.Sliced;
                // With its centre off, the frame draws only the bevel, and the black fill added
                // below shows through the middle.
                m.fillCenter = false;
                m.color = Color.white;

                if (mt.Find("OldFill") == null) AddFill(m.rectTransform, 4f, 1f); // every style puts the frame's own fill behind it

                Button b = m.GetComponent<Button>();
                if (b != null)
                {
                    // Colour tint is what makes the hover colours below apply to the frame image.
                    b.transition = Selectable.Transition.ColorTint;
                    // Drop any sprite swap states and override sprite so only
                    // the frame sprite is drawn.
                    b.spriteState = default(SpriteState);
                    m.overrideSprite = null;
                    ColorBlock cb = b.colors;
                    cb.normalColor      = Color.white;
                    // The framed button is white at rest, red on hover and when selected, and
                    // light grey while pressed.
                    cb.highlightedColor = new Color(1f, 0f, 0f, 1f);
                    cb.pressedColor     = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f);
                    cb.selectedColor    = new Color(1f, 0f, 0f, 1f);
                    cb.disabledColor    = new Color(0.8f, 0.8f, 0.8f, 1f);
                    cb.colorMultiplier  = 1f;
                    cb.fadeDuration     = 0.1f;
                    b.colors = cb;

                    // OldFillTint drives the button's fill strip.
                    Transform fillTransform = mt.Find("OldFill");
                    // The component is added once per button, and its fill field is set to the
                    // fill image just created for it.
                    if (fillTransform != null && b.GetComponent<OldFillTint>() == null)
                    {
                        OldFillTint t = b.gameObject.AddComponent<OldFillTint>();
                        t.fill = fillTransform.GetComponent<Image>();
                    }
                }
            }

            // ---- Text: the game's own TMP font on every label ----
            // Without the menu font, look for a loaded "vcr" font every two seconds.
            TMP_FontAsset uiFont = menuFont;
            if (uiFont == null && Time.unscaledTime >= nextFontSearch)
            {
                nextFontSearch = Time.unscaledTime + 2f;
                // The search covers every font asset loaded, including ones not used by any scene
                // object; the first whose name contains "vcr" in any case is kept in menuFont,
                // which ends the search.
                foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                    if (f != null && f.name.IndexOf("vcr", StringComparison.OrdinalIgnoreCase) >= 0)
                        { uiFont = f; menuFont = f; break; }
            }
            foreach (TMP_Text tm in bg.GetComponentsInChildren<TMP_Text>(true))
            {
                if (tm == null) continue;
                int id = tm.GetInstanceID();
                // HashSet.Add returns true only the first time an ID is seen in this scene.
                bool first = styledTexts.Add(id);
                if (!first && !full) continue; // already styled texts are only revisited on full passes
                Transform tp = tm.transform.parent;
                // GetComponentInParent checks the text's own object as well as its ancestors.
                bool isButtonLabel = tm.GetComponentInParent<Button>() != null;
                // Example: a text named "Title" counts as a title only when a "Button 1" sibling
                // exists; a "Menu Title" text always counts.
                bool titleish = tp != null &&
                    (tm.name == "Menu Title" || (tm.name == "Title" && tp.Find("Button 1") != null));
                // A title that sits under a Button is a button's label,
                // not the shop title.
                bool restyle = titleish && !isButtonLabel;

                if (first)
                {
                    // The font is changed only on first sighting, so a font the game sets later is
                    // kept on partial passes.
                    if (uiFont != null && tm.font != uiFont)
                    {
                        // glyphs that no longer exist become black boxes:
                        // keep the old font reachable as fallback
                        TMP_FontAsset prev = tm.font;
                        if (prev != null && prev != uiFont)
                        {
                            // The fallback table belongs to the shared font asset, so the old font
                            // is added once there and every text using the new font can draw
                            // glyphs only the old font had.
                            if (uiFont.fallbackFontAssetTable == null)
                                uiFont.fallbackFontAssetTable = new List<TMP_FontAsset>();
                            if (!uiFont.fallbackFontAssetTable.Contains(prev))
                                uiFont.fallbackFontAssetTable.Add(prev);
                        }
                        tm.font = uiFont;
                        // SetAllDirty makes TextMeshPro rebuild the mesh with the new font.
                        tm.SetAllDirty();
                    }
                    // The UpperCase style shows capitals without changing the stored text, so the
                    // text checks below still see the original string.
                    tm.fontStyle = FontStyles.UpperCase;
                    if (restyle)
                    {
                        tm.enableAutoSizing = true;
                        tm.fontSizeMin = 12f;
                        tm.fontSizeMax = 28f;
                        tm.enableWordWrapping = false; // one line, however fat the font is
                        tm.overflowMode = TextOverflowModes.Overflow;
                        tm.alignment = TextAlignmentOptions.Center;
                        tm.color = Color.white;
                        // Stretch the title across the top of its parent, 40 tall.
                        SetRect(tm.rectTransform, 0f, 1f, 1f, 1f, 0.5f, 1f, 0, -8f, -20f, 40f);
                    }
                    else
                    {
                        // Labels of buttons, sliders and framed boxes shrink to fit;
                        // slider labels start smaller.
                        bool isInputLabel = tm.GetComponentInParent<Slider>() != null;
                        // The size set before autosizing becomes the upper limit. Example: a
                        // button label at 36 autosizes between 14.4 and 36; a slider label at 30
                        // autosizes between 12 and 21.
                        float styledSize = tm.fontSize;
                        if (styledSize > 4f
                            && (isButtonLabel || isInputLabel
                                || (tp != null && tp.GetComponent<Image>() != null)))
                        {
                            tm.enableAutoSizing = true;
                            tm.fontSizeMax = isInputLabel ? styledSize * 0.7f : styledSize;
                            // The 4-unit floor applies to small labels, for example a size of 8
                            // would give 3.2 and is raised to 4.
                            tm.fontSizeMin = Mathf.Max(4f, styledSize * 0.4f);
                            if (isInputLabel)
                            {
                                // Long slider labels sit at the top with a small
                                // top margin, short ones at the bottom.
                                bool longText = (tm.text ?? "").Length > 4;
                                tm.alignment = longText
                                    ? TextAlignmentOptions.Top
                                    : TextAlignmentOptions.Bottom;
                                if (longText)
                                {
                                    Vector4 margin = tm.margin;
                                    margin.y = 4f; // avoid vertically overflow
                                    tm.margin = margin;
                                }
                            }
                        }
                    }
                }

                if (restyle)
                {
                    // The main menu button look: tags around the readable label
                    string t = tm.text ?? "";
                    // The "--" check keeps full passes from wrapping the text again. Example:
                    // "Shop" becomes "--Shop--", shown in capitals through the UpperCase style; an
                    // empty text is left alone.
                    if (t.Length > 0 && !t.StartsWith("--"))
                        tm.text = "--" + t.Trim() + "--";
                }
                else
                {
                    // The rebuild happens only on a text's first sighting, not on each full pass.
                    if (tp != null && first)
                    {
                        // Rebuild the row's layout now so the margin below is
                        // measured against up-to-date rects.
                        RectTransform rowRt = tp as RectTransform;
                        if (rowRt != null)
                            LayoutRebuilder.ForceRebuildLayoutImmediate(rowRt);
                    }
                    // Requirement labels are skipped because OnWillRenderCanvases manages them;
                    // other row texts get their margin rechecked on first sighting and on each
                    // full pass.
                    if (tp != null && tm.name != "Requirement") FixRowMargin(tm);
                }

                // Slider labels and requirement rows are kept up to date in
                // OnWillRenderCanvases.
                if (tm.GetComponentInParent<Slider>() != null && sliderIds.Add(id))
                    sliderTexts.Add(tm);

                if (tm.name == "Requirement" && tp != null && requirementIds.Add(id))
                    requirementTexts.Add(tm);
            }
        }

        // Runs right before the canvases are rendered: long slider labels stay
        // top-aligned with their top margin, and requirement rows are hidden
        // while they are empty or read "unlocked".
        void OnWillRenderCanvases()
        {
            // Counting down lets labels destroyed since the last render be removed in place.
            for (int i = sliderTexts.Count - 1; i >= 0; i--)
            {
                TMP_Text tm = sliderTexts[i];
                if (tm == null) { sliderTexts.RemoveAt(i); continue; }
                string cur = (tm.text ?? "").Trim();
                if (cur.Length <= 4) continue; // short values keep their alignment
                if (tm.alignment != TextAlignmentOptions.Top) tm.alignment = TextAlignmentOptions.Top;
                Vector4 m = tm.margin;
                // Alignment and margin are set again before every render, so whatever the game
                // wrote since is overridden before drawing; the 0.1 tolerance avoids needless
                // writes.
                if (Mathf.Abs(m.y - SliderLabelTopMargin) > 0.1f) { m.y = SliderLabelTopMargin; tm.margin = m; }
            }

            for (int i = requirementTexts.Count - 1; i >= 0; i--)
            {
                TMP_Text tm = requirementTexts[i];
                if (tm == null) { requirementTexts.RemoveAt(i); continue; }
                string t = tm.text ?? "";
                // A row counts as empty when its text is blank or contains "unlocked" in any case.
                bool none = t.Length == 0 || t.IndexOf("unlocked", StringComparison.OrdinalIgnoreCase) >= 0;
                CanvasGroup g = tm.GetComponent<CanvasGroup>();
                // A CanvasGroup is added on first use; changing its alpha hides the row and keeps
                // the text object active.
                if (g == null) g = tm.gameObject.AddComponent<CanvasGroup>();
                float target = none ? 0f : 1f;
                if (g.alpha != target) g.alpha = target;
                // While the requirement is hidden, the row's Title is centered
                // vertically.
                Transform tp = tm.transform.parent;
                RectTransform title = tp == null ? null : tp.Find("Title") as RectTransform;
                if (title != null)
                {
                    if (none)
                    {
                        // The pivot and alignment are written only while the pivot is not already
                        // 0.5, so the title is not dirtied on every render.
                        if (Mathf.Abs(title.pivot.y - 0.5f) > 0.01f)
                        {
                            title.pivot = new Vector2(title.pivot.x, 0.5f);
                            TMP_Text tt = title.GetComponent<TMP_Text>();
                            if (tt != null) tt.alignment = TextAlignmentOptions.MidlineLeft;
                        }
                    }
                }
            }
        }

        // Give a row's text a left margin that clears any small image to its
        // left in the same row, measured in the text's own units.
        static readonly Vector3[] textCorners = new Vector3[4];
        /// <summary>
        /// Shared buffers for GetWorldCorners avoid allocating arrays on each call; they are only
        /// used from Unity's main thread.
        /// </summary>
        static readonly Vector3[] otherCorners = new Vector3[4];

        /// <summary>
        /// Finds the sibling images that overlap the text from the left and sets the text's left
        /// margin past the rightmost of them; only the x margin changes.
        /// </summary>
        static void FixRowMargin(TMP_Text tx)
        {
            Transform p = tx.transform.parent;
            RectTransform box = p as RectTransform;
            if (box == null) return;
            // world-to-local scale of the label
            // lossyScale.x converts world widths back to the text's own units; at nearly zero
            // scale the method returns instead of dividing by it.
            float unit = Mathf.Abs(tx.rectTransform.lossyScale.x);
            if (unit < 0.0001f) return;
            tx.rectTransform.GetWorldCorners(textCorners);
            // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
            // indices 0 and 2 give the left and right edges.
            float left  = textCorners[0].x;
            float mid   = (textCorners[0].x + textCorners[2].x) * 0.5f;
            box.GetWorldCorners(otherCorners);
            float boxW = otherCorners[2].x - otherCorners[0].x;

            float need = 0f;
            for (int i = 0; i < p.childCount; i++)
            {
                Transform c = p.GetChild(i);
                if (c == tx.transform || c.name == "OldFill") continue; // our own strip / the text itself
                Image im = c.GetComponent<Image>();
                RectTransform r = c as RectTransform;
                if (im == null || r == null || !c.gameObject.activeInHierarchy) continue;
                r.GetWorldCorners(otherCorners);
                float cw = otherCorners[2].x - otherCorners[0].x;
                float cx = (otherCorners[0].x + otherCorners[2].x) * 0.5f;
                // Only active images with a positive width, no wider than 40% of the row and
                // centred left of the text's centre are counted.
                if (cw <= 0f || cw > boxW * 0.4f || cx >= mid) continue;
                // The distance by which the image's right edge reaches past the text's left edge;
                // an image ending left of the text gives a negative value and does not count.
                float right = otherCorners[2].x - left;
                if (right > need) need = right;
            }
            // a few pixels once nothing stands in the way,
            // some breathing room past an image otherwise
            float want = need > 0f ? (need / unit) + 6f : 5f;
            if (want < 5f) want = 5f;
            Vector4 m = tx.margin;
            // The margin is written only when it changes by more than half a unit, so repeated
            // passes do not dirty the text.
            if (Mathf.Abs(m.x - want) > 0.5f) { m.x = want; tx.margin = m; }
        }

        // Replaces the shop's Logo with a "--MENU--" text in the menu font,
        // taking over the logo's rect.
        void MakeMenuTitle(RectTransform logo)
        {
            // Sits under the same parent with the logo's anchors, pivot, position and size, so it
            // fills the space of the logo that RestyleShop hides.
            if (logo == null) return;
            GameObject go = new GameObject("OldMenuTitle",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(logo.parent, false);
            r.anchorMin = logo.anchorMin; r.anchorMax = logo.anchorMax;
            r.pivot = logo.pivot;
            r.anchoredPosition = logo.anchoredPosition;
            r.sizeDelta = logo.sizeDelta;
            TextMeshProUGUI tm = go.GetComponent<TextMeshProUGUI>();
            // Without menuFont the title uses TextMeshPro's default font. Because it lies under
            // the shop's Background, RestyleShop's text pass later picks it up like any other
            // label.
            if (menuFont != null) tm.font = menuFont;
            tm.text = "--MENU--";
            tm.fontSize = 32;
            tm.enableAutoSizing = false;
            tm.alignment = TextAlignmentOptions.Center;
            tm.color = Color.white;
            tm.raycastTarget = false;
        }

        /// <summary>
        /// Makes a child invisible and lets clicks pass through it while it stays active; a missing
        /// child is ignored, and repeated calls reuse the same CanvasGroup.
        /// </summary>
        static void Hide(Transform parent, string childName)
        {
            Transform t = parent.Find(childName);
            if (t == null) return;
            CanvasGroup g = t.GetComponent<CanvasGroup>();
            if (g == null) g = t.gameObject.AddComponent<CanvasGroup>();
            g.alpha = 0f;
            g.blocksRaycasts = false;
        }

        /// <summary>
        /// Arguments are anchor min, anchor max, pivot, anchored position and size delta; each
        /// property is written only when it differs, so calling this every frame does not dirty the
        /// layout.
        /// </summary>
        static void SetRect(RectTransform rt,
            float aminX, float aminY, float amaxX, float amaxY,
            float pivX, float pivY, float posX, float posY, float sizeX, float sizeY)
        {
            Vector2 amin = new Vector2(aminX, aminY);
            Vector2 amax = new Vector2(amaxX, amaxY);
            Vector2 pivot = new Vector2(pivX, pivY);
            Vector2 pos = new Vector2(posX, posY);
            Vector2 size = new Vector2(sizeX, sizeY);
            if (rt.anchorMin != amin) rt.anchorMin = amin;
            if (rt.anchorMax != amax) rt.anchorMax = amax;
            if (rt.pivot != pivot) rt.pivot = pivot;
            if (rt.anchoredPosition != pos) rt.anchoredPosition = pos;
            if (rt.sizeDelta != size) rt.sizeDelta = size;
        }
    }
}
