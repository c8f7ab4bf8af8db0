// Stand-in builders for the game's splash screen, main menu, HUD, audio managers and the objects behind the audio cues.
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class GameWorld
{
    static readonly Color MWhite = Color.white, MOrange = new Color(1f, .55f, 0f, 1f), MDarkOrange = new Color(.5f, .25f, 0f, 1f), MBlue = new Color(.2f, .4f, 1f, 1f);
    static TMP_FontAsset menuFont;

    public static SplashScreenUI ShowSplashScreen()
    {
        GameObject go = new GameObject("Splash Screen UI");
        go.SetActive(false);
        RectTransform root = go.AddComponent<RectTransform>();
        root.sizeDelta = new Vector2(1280f, 720f);
        RectTransform semiwork = MRect(root, "Semiwork", 400f, 200f);
        semiwork.gameObject.AddComponent<RawImage>().texture = new Texture2D(400, 200) { name = "semiwork_logo" };
        RectTransform warning = MRect(root, "Warning", 800f, 300f);
        MText(warning, "Text 1", "WARNING", MOrange);
        MText(warning, "Text 2", "This game contains flashing lights.", MWhite);
        MText(warning, "Text 3", "Take care if you are sensitive to them.", MWhite);
        SplashScreenUI ui = go.AddComponent<SplashScreenUI>();
        ui.semiworkTransform = semiwork;
        ui.warningTransform = warning;
        go.SetActive(true);
        return ui;
    }

    public static void ShowMainMenu()
    {
        if (SplashScreenUI.instance) Object.Destroy(SplashScreenUI.instance.gameObject);
        EnsureAudio();
        if (!RunManager.instance) StartGame();
        if (!MenuManager.instance) BuildMenuServices();
        RunManager run = RunManager.instance;
        if (run.levelCurrent != run.levelMainMenu) run.ChangeLevel(false, false, RunManager.ChangeLevelType.MainMenu);
        else if (MainMenuOpen.instance && !MenuPageMain.instance) BuildMainMenuPage(MainMenuOpen.instance.transform);
    }

    static void EnsureAudio()
    {
        if (AudioManager.instance) return;
        GameObject go = new GameObject("Audio Manager");
        go.SetActive(false);
        AudioManager audio = go.AddComponent<AudioManager>();
        audio.SoundMasterGroup = new AudioMixerGroup { name = "Sound Effects" };
        audio.MusicMasterGroup = new AudioMixerGroup { name = "Music" };
        GameObject prefab = AsPrefab(new GameObject("Audio Default"));
        AudioSource source = prefab.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.spatialBlend = 1f;
        source.maxDistance = 30f;
        source.outputAudioMixerGroup = audio.SoundMasterGroup;
        prefab.AddComponent<AudioLowPassLogic>();
        audio.AudioDefault = prefab;
        GameObject listener = new GameObject("Audio Listener");
        listener.transform.SetParent(go.transform, false);
        audio.AudioListener = listener.AddComponent<AudioListenerFollow>();
        go.SetActive(true);
    }

    static void BuildMenuServices()
    {
        MenuManager menu = new GameObject("Menu Manager").AddComponent<MenuManager>();
        menu.soundTick = MSound("menu tick", 0f);
        menu.soundHover = MSound("menu hover", 0f);
        AudioSource music = ConstantMusic.instance.GetComponent<AudioSource>();
        music.clip = MClip("main menu music", 60f);
        music.loop = true;
        music.outputAudioMixerGroup = AudioManager.instance.MusicMasterGroup;
        music.Play();
        GameObject sky = new GameObject("Truck Halloween Lighting");
        sky.transform.SetParent(RunManager.instance.levelMainMenu.StartRooms[0].prefab.transform, false);
        Material skyMaterial = new Material(Shader.Find("Skybox/Halloween")) { name = "Halloween Sky" };
        skyMaterial.SetTexture("_MoonTex", new Texture2D(64, 64) { name = "halloween_moon" });
        sky.AddComponent<TruckHalloweenLighting>().skyMaterial = skyMaterial;
        GameObject hudObject = GameObject.Find("HUD") ?? new GameObject("HUD");
        RectTransform hud = hudObject.GetComponent<RectTransform>() ?? hudObject.AddComponent<RectTransform>();
        hud.sizeDelta = new Vector2(1280f, 720f);
        MRaw(hud, "Logo", MWhite, new Texture2D(512, 128) { name = "repo_logo_shadow_alpha" }).rectTransform.sizeDelta = new Vector2(400f, 100f);
        MText(hud, "Version", "v0.1.0", MWhite);
        RectTransform cursor = MRect(hud, "Menu Cursor", 20f, 20f);
        MRaw(cursor, "Cursor Image", MOrange, new Texture2D(16, 16) { name = "cursor" });
        cursor.gameObject.AddComponent<MenuCursor>();
        RectTransform chatRoot = MRect(hud, "Chat", 600f, 40f);
        chatRoot.gameObject.SetActive(false);
        ChatUI chat = chatRoot.gameObject.AddComponent<ChatUI>();
        chat.chatPrefixText = MText(chatRoot, "Chat Prefix", "CHAT:", MWhite);
        chat.chatText = MText(chatRoot, "Chat Text", "", MWhite);
        chatRoot.gameObject.SetActive(true);
        new GameObject("Chat Manager").AddComponent<ChatManager>().chatUI = chat;
        RectTransform loadingRoot = MRect(hud, "Loading", 400f, 100f);
        loadingRoot.gameObject.SetActive(false);
        loadingRoot.gameObject.AddComponent<LoadingUI>().levelNumberText = MText(loadingRoot, "Level Number", "LEVEL 1", MWhite);
        loadingRoot.gameObject.SetActive(true);
        RectTransform spectate = MRect(hud, "Spectate List", 300f, 30f);
        spectate.gameObject.SetActive(false);
        spectate.gameObject.AddComponent<MenuSpectateList>().uiText = MText(spectate, "Spectate Text", "SPECTATING:", MWhite);
        spectate.gameObject.SetActive(true);
    }

    static void BuildMainMenuPage(Transform parent)
    {
        RectTransform canvas = MRect(parent, "Menu Canvas", 1280f, 720f);
        canvas.gameObject.SetActive(false);
        RectTransform box = MRect(canvas, "Menu Selection Box", 200f, 40f);
        box.gameObject.AddComponent<MenuSelectionBox>().image = box.gameObject.AddComponent<RawImage>();
        RectTransform pageRect = MRect(canvas, "Menu Page Main", 1280f, 720f);
        GameObject page = pageRect.gameObject;
        MenuPage menuPage = page.AddComponent<MenuPage>();
        menuPage.menuHeader = MText(pageRect, "Header", "MAIN MENU", MWhite);
        MenuPageMain main = page.AddComponent<MenuPageMain>();
        RectTransform left = MRect(pageRect, "Left", 400f, 720f);
        RectTransform header = MRect(left, "Header", 400f, 160f);
        MText(header, "Build Name", "v0.1.0", MWhite);
        MRaw(header, "Logo", MWhite, new Texture2D(512, 128) { name = "repo_logo_shadow_alpha" }).rectTransform.sizeDelta = new Vector2(400f, 100f);
        main.rectTransformLeft = left;
        MButton(left, "Menu Button - Host Game", "HOST GAME");
        main.customizeButton = MButton(left, "Menu Button - Customize", "CUSTOMIZE");
        MButton(left, "Menu Button - Back", "BACK");
        main.marketingTitleText = MText(pageRect, "Marketing Title", "NEW UPDATE!", MOrange);

        RectTransform sliderRoot = MRect(pageRect, "Slider - Music Volume", 300f, 30f);
        MenuSlider slider = sliderRoot.gameObject.AddComponent<MenuSlider>();
        MText(sliderRoot, "Big Setting Text", "MUSIC VOLUME", MWhite).gameObject.AddComponent<MenuBigSettingText>();
        slider.segmentText = MText(sliderRoot, "Segment Text", "50", MOrange);
        slider.segmentMaskText = MText(sliderRoot, "Segment Mask Text", "50", MOrange);
        slider.sliderBG = MRect(sliderRoot, "Slider BG", 300f, 30f);
        MRaw(slider.sliderBG, "RawImage (3)", MBlue);
        MRaw(slider.sliderBG, "RawImage (1)", MBlue);
        slider.settingsBar = MRaw(sliderRoot, "Settings Bar", MOrange).transform;
        MRaw(slider.settingsBar, "RawImage", MDarkOrange);
        slider.barPointer = MRaw(sliderRoot, "Bar Pointer", MOrange).transform;
        slider.barSize = MRaw(sliderRoot, "Bar Size", MDarkOrange).transform;
        slider.extraBar = MRaw(sliderRoot, "Extra Bar", MOrange).transform;
        MRaw(slider.extraBar, "RawImage (1)", MOrange);

        RectTransform inputRoot = MRect(pageRect, "Text Input", 300f, 30f);
        MenuTextInput input = inputRoot.gameObject.AddComponent<MenuTextInput>();
        input.textMain = MText(inputRoot, "Text Main", "", MOrange);
        input.textCursor = MText(inputRoot, "Text Cursor", "|", MOrange);

        RectTransform keyRoot = MRect(pageRect, "Big Button - Jump", 200f, 40f);
        MenuBigButton key = keyRoot.gameObject.AddComponent<MenuBigButton>();
        RectTransform keyBg = MRect(keyRoot, "Main Bg", 200f, 40f);
        foreach (string name in new[] { "RawImage (3)", "RawImage (6)", "RawImage (1)" }) MRaw(keyBg, name, MBlue);
        key.mainButtonBG = MRaw(keyRoot, "Main Button BG", MOrange);
        key.behindButtonBG = MRaw(keyRoot, "Behind Button BG", MDarkOrange);

        RectTransform toggleRoot = MRect(pageRect, "Two Options - Vsync", 300f, 30f);
        MenuTwoOptions toggle = toggleRoot.gameObject.AddComponent<MenuTwoOptions>();
        toggle.optionsBoxBehind = MRaw(toggleRoot, "Options Box Behind", MDarkOrange).transform;
        MText(toggle.optionsBoxBehind, "Option Text", "ON", MOrange);
        toggle.optionsBox = MRaw(toggleRoot, "Options Box", MBlue).transform;
        MRaw(toggleRoot, "RawImage", MBlue);
        MRaw(MRect(toggleRoot, "SliderBG", 300f, 30f), "RawImage (3)", MBlue);

        RectTransform scrollRoot = MRect(pageRect, "Scroll Box", 300f, 300f);
        MenuScrollBox scroll = scrollRoot.gameObject.AddComponent<MenuScrollBox>();
        scroll.scrollBar = MRaw(scrollRoot, "Scroll Bar", MBlue).gameObject;
        scroll.scrollHandle = MRaw(scroll.scrollBar.transform, "Scroll Handle", MBlue).transform;

        RectTransform loadingRoot = MRect(pageRect, "Loading Graphics", 60f, 60f);
        MenuLoadingGraphics loading = loadingRoot.gameObject.AddComponent<MenuLoadingGraphics>();
        loading.loadingCircle = MRaw(loadingRoot, "Loading Circle", MOrange).transform;
        loading.loadingHourglass = MRaw(loadingRoot, "Loading Hourglass", MDarkOrange).transform;

        RectTransform regionRoot = MRect(pageRect, "Region - eu", 300f, 30f);
        regionRoot.gameObject.AddComponent<MenuElementRegion>().textName = MText(regionRoot, "Region Name", "", MWhite);
        RectTransform languageRoot = MRect(pageRect, "Language - English", 300f, 30f);
        MenuElementLanguage language = languageRoot.gameObject.AddComponent<MenuElementLanguage>();
        language.textName = MText(languageRoot, "Language Name", "", MWhite);
        language.border = MRaw(languageRoot, "Border", MBlue);
        language.background = MRaw(languageRoot, "Background", MBlue);
        RectTransform headRoot = MRect(pageRect, "Menu Player Head", 80f, 80f);
        headRoot.gameObject.AddComponent<MenuPlayerHead>();
        MRaw(headRoot, "Head", MOrange);
        MRaw(headRoot, "Eye Left", MWhite);
        MRaw(headRoot, "Eye Right", MWhite);
        RectTransform saveRoot = MRect(pageRect, "Save File", 300f, 30f);
        saveRoot.gameObject.AddComponent<MenuElementSaveFile>().saveFileHeader = MText(saveRoot, "Save File Header", "", MWhite);
        canvas.gameObject.SetActive(true);
    }

    public static MenuButton ShowColorPage()
    {
        RectTransform pageRect = MRect(MenuPageMain.instance.transform.parent, "Menu Page Color", 1280f, 720f);
        pageRect.gameObject.SetActive(false);
        pageRect.gameObject.AddComponent<MenuPage>().menuHeader = MText(pageRect, "Header", "COLOR", MWhite);
        pageRect.gameObject.AddComponent<MenuPageColor>();
        RectTransform swatch = MRect(pageRect, "Menu Button Color", 40f, 40f);
        swatch.gameObject.AddComponent<MenuButtonColor>();
        MenuButton button = swatch.gameObject.AddComponent<MenuButton>();
        button.buttonText = MText(swatch, "Swatch", "#", MOrange);
        button.colorNormal = MOrange;
        pageRect.gameObject.SetActive(true);
        return button;
    }

    public static MusicEnemySighting SpawnEnemySightingMusic()
    {
        GameObject go = new GameObject("Music Enemy Sighting");
        AudioSource source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        if (AudioManager.instance) source.outputAudioMixerGroup = AudioManager.instance.MusicMasterGroup;
        MusicEnemySighting music = go.AddComponent<MusicEnemySighting>();
        music.audioSource = source;
        music.sightingClips = new[] { MClip("music enemy sighting 01", 3f), MClip("music enemy sighting 02", 3f) };
        return music;
    }

    public static ItemMine SpawnMine(Vector3 position, bool explosive = true)
    {
        GameObject go = new GameObject(explosive ? "Item Mine Explosive" : "Item Mine");
        go.SetActive(false);
        go.transform.position = position;
        ItemMine mine = go.AddComponent<ItemMine>();
        mine.soundTriggereringBeep = MSound("item mine beep", .5f);
        if (explosive)
        {
            ParticleScriptExplosion explosion = go.AddComponent<ParticleScriptExplosion>();
            explosion.explosionPreset = ScriptableObject.CreateInstance<ExplosionPreset>();
            explosion.explosionPreset.name = "Explosion Preset Mine";
            explosion.explosionPreset.explosionSoundBig = MSound("explosion big", 1f, 2f);
            explosion.explosionPreset.explosionSoundBigGlobal = MSound("explosion big global", 1f, 3f);
            go.AddComponent<ItemMineExplosive>().particleScriptExplosion = explosion;
        }
        go.SetActive(true);
        return mine;
    }

    public static ValuableDiscoverGraphic ShowDiscoverGraphic(ValuableDiscoverGraphic.State state)
    {
        RectTransform root = MRect(null, "Valuable Discover Graphic", 100f, 100f);
        root.gameObject.SetActive(false);
        ValuableDiscoverGraphic graphic = root.gameObject.AddComponent<ValuableDiscoverGraphic>();
        graphic.state = state;
        RectTransform Corner(string name) { RectTransform r = MRect(root, name, 20f, 20f); r.gameObject.AddComponent<Image>(); return r; }
        graphic.topLeft = Corner("Top Left");
        graphic.topRight = Corner("Top Right");
        graphic.botLeft = Corner("Bot Left");
        graphic.botRight = Corner("Bot Right");
        graphic.middle = Corner("Middle");
        root.gameObject.SetActive(true);
        return graphic;
    }

    public static PhysGrabCart SpawnCart(Vector3 position)
    {
        GameObject go = new GameObject("Item Cart Medium");
        go.SetActive(false);
        go.transform.position = position;
        GameObject screen = new GameObject("Value Screen");
        screen.transform.SetParent(go.transform, false);
        PhysGrabCartValueScreen valueScreen = screen.AddComponent<PhysGrabCartValueScreen>();
        valueScreen.displayText = screen.AddComponent<TextMeshPro>();
        valueScreen.displayText.font = MFont();
        valueScreen.displayText.color = MOrange;
        PhysGrabCart cart = go.AddComponent<PhysGrabCart>();
        cart.valueScreen = valueScreen;
        go.SetActive(true);
        return cart;
    }

    public static ExtractionHalloweenTower SpawnHalloweenTower(Vector3 position, bool approved = true)
    {
        GameObject go = new GameObject("Extraction Halloween Tower");
        go.SetActive(false);
        go.transform.position = position;
        ExtractionHalloweenTower tower = go.AddComponent<ExtractionHalloweenTower>();
        tower.approvedMoonTexture = new Texture2D(64, 64) { name = "halloween_moon_approved" };
        tower.disapprovedMoonTexture = new Texture2D(64, 64) { name = "halloween_moon_disapproved" };
        tower.approved = approved;
        tower.moonRenderer = go.AddComponent<MeshRenderer>();
        tower.moonRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "Halloween Moon" };
        go.SetActive(true);
        return tower;
    }

    /// <summary>
    /// Each clip is mono at 44100 Hz, so a 60-second clip holds 2,646,000 samples and a 3-second
    /// one 132,300; nothing here writes sample data into them.
    /// </summary>
    static AudioClip MClip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    static Sound MSound(string clip, float spatialBlend, float seconds = 1f) => new Sound { Sounds = new[] { MClip(clip, seconds) }, SpatialBlend = spatialBlend };

    static TMP_FontAsset MFont()
    {
        if (menuFont) return menuFont;
        Material material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "Menu Font SDF Material" };
        material.SetColor(ShaderUtilities.ID_FaceColor, Color.white);
        material.SetColor(ShaderUtilities.ID_OutlineColor, Color.black);
        return menuFont = new TMP_FontAsset { name = "Menu Font SDF", material = material };
    }

    static RectTransform MRect(Transform parent, string name, float width = 100f, float height = 30f)
    {
        RectTransform rect = new GameObject(name).AddComponent<RectTransform>();
        if (parent) rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    static TextMeshProUGUI MText(Transform parent, string name, string text, Color color)
    {
        TextMeshProUGUI label = MRect(parent, name, 300f, 30f).gameObject.AddComponent<TextMeshProUGUI>();
        label.font = MFont();
        label.text = text;
        label.color = color;
        return label;
    }

    static RawImage MRaw(Transform parent, string name, Color color, Texture texture = null)
    {
        RawImage image = MRect(parent, name).gameObject.AddComponent<RawImage>();
        image.color = color;
        image.texture = texture;
        return image;
    }

    static MenuButton MButton(Transform parent, string name, string label)
    {
        RectTransform rect = MRect(parent, name, 300f, 40f);
        TextMeshProUGUI text = MText(rect, "ButtonText", label, MWhite);
        MenuButton button = rect.gameObject.AddComponent<MenuButton>();
        button.buttonText = text;
        return button;
    }
}
