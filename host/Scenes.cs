// Start program: the scenes and Resources prefabs Unity would load from the project's scene and prefab
// files, built in code (objects, components, inspector values, button wiring; blank placeholder sprites and sound clips).
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Builds in code the scenes the game loads and the assets it loads by path. Register maps scene
/// indexes 0 to 4 to builder methods and fills Resources with mission prefabs and silent sound
/// clips. Each builder makes a camera, a Canvas root and named UI objects, assigns them to
/// controller fields and wires buttons to controller methods. The helpers stack: Go makes an
/// object, Ui gives it a size, Img adds an Image with a blank sprite named after it, and Btn adds a
/// Button. Names matter, since the click and show commands find and print objects by name.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Canvas size in units; SceneStart sets orthographicSize to ScreenH / 2 = 640, so the main
    /// camera spans 1280 units vertically.
    /// </summary>
    public const float ScreenW = 720, ScreenH = 1280;
    /// <summary>
    /// Turned into sprites for the stage-select mission icons, in this order.
    /// </summary>
    static readonly string[] MissionSprites = { "red", "orange", "yellow", "green", "blue", "violet", "crocodile", "lava", "bag", "frozen" };
    static readonly string[] Boosters = { "item_spoon", "item_cane", "item_pudding", "item_plus1" };
    /// <summary>
    /// Each entry is "id:jewels:price", split on ':' in JewelShop; "bronze_pack:55:$4.99" becomes a
    /// button named bronze_pack with texts "55" and "$4.99".
    /// </summary>
    static readonly string[] Packs = { "extra_pack:10:$0.99", "bronze_pack:55:$4.99", "silver_pack:115:$9.99", "iron_pack:235:$19.99", "gold_pack:370:$29.99", "plantinum_pack:650:$49.99" };
    /// <summary>
    /// One link button each in the more-games window, all at the same local position.
    /// </summary>
    static readonly string[] MoreGames = { "jumpingjelly", "branchspin", "shiningslots", "jellybounce", "bounce", "jellyjellycrush2", "eggmania" };

    /// <summary>
    /// Keyed by asset name and shared by Asset and Effect; Register clears it, so each Boot builds
    /// fresh prefabs.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, GameObject> prefabs = new System.Collections.Generic.Dictionary<string, GameObject>();

    // Prefabs are assets: made once per world and shared by every load of the scenes that use them.
    static GameObject Asset(string key, Func<GameObject> make)
    {
        GameObject go;
        // The entry is rebuilt when it is missing or when Unity's null comparison reports the
        // stored object as destroyed.
        if (!prefabs.TryGetValue(key, out go) || go == null) prefabs[key] = go = make();
        return go;
    }

    public static void Register()
    {
        prefabs.Clear();
        // Boot loads index 0, so GameLoader is always the first scene built.
        SceneManager.Register(0, "GameLoader", BuildGameLoader);
        SceneManager.Register(1, "Title", BuildTitle);
        SceneManager.Register(2, "StageSelect", BuildStageSelect);
        SceneManager.Register(3, "Game", BuildGame);
        SceneManager.Register(4, "Loading", BuildLoading);
        // mission_top also gets a hidden point_check text and top_check image; mission_fail gets
        // top_check and top_check_x images.
        Resources.Register("Prefabs/window/mission_top", MissionPrefab("mission_top", "point_check", "top_check"));
        Resources.Register("Prefabs/window/mission_goal", MissionPrefab("mission_goal"));
        Resources.Register("Prefabs/window/mission_fail", MissionPrefab("mission_fail", "top_check", "top_check_x"));
        Resources.Register("Prefabs/window/mission_stageselect", MissionPrefab("mission_stageselect"));
        // Every sound name in these SoundEffect arrays is registered under "Sounds/" as an empty
        // clip carrying that name.
        foreach (string[] sounds in new[] { SoundEffect.Explosion, SoundEffect.Drop, SoundEffect.Combo, SoundEffect.Special, SoundEffect.Button, SoundEffect.Title, SoundEffect.BackGround })
            foreach (string sound in sounds) Resources.Register("Sounds/" + sound, new AudioClip { name = sound });
    }

    // ---------------------------------------------------------------- building blocks
    static Sprite Spr(string name, float size = 78)
    {
        // A blank square placeholder with no texture and a centred pivot; the default side of 78
        // matches a board square.
        Sprite s = Sprite.Create(null, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    static Sprite[] Sprites(params string[] names)
    {
        return Array.ConvertAll(names, n => Spr(n));
    }

    /// <summary>
    /// The position is local to the parent, and z is always 0.
    /// </summary>
    static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static GameObject Prefab(string name)
    {
        return Player.MakePrefab(new GameObject(name));
    }

    static GameObject Ui(string name, Transform parent, float x, float y, float w, float h)
    {
        GameObject go = Go(name, parent, x, y);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        return go;
    }

    /// <summary>
    /// The sprite takes the object's name and the shorter side, so a 720 by 1280 image gets a 720
    /// square sprite.
    /// </summary>
    static Image Img(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        Image img = Ui(name, parent, x, y, w, h).AddComponent<Image>();
        img.sprite = Spr(name, Math.Min(w, h));
        img.gameObject.SetActive(active);
        return img;
    }

    /// <summary>
    /// A full-canvas image, left inactive; used for dimming layers and loading screens.
    /// </summary>
    static GameObject Overlay(string name, Transform parent)
    {
        return Img(name, parent, 0, 0, ScreenW, ScreenH, false).gameObject;
    }

    /// <summary>
    /// Every Text gets a 400 by 60 box; the active flag lets hidden labels be built in place.
    /// </summary>
    static Text Txt(string name, Transform parent, float x, float y, string text = "", bool active = true)
    {
        Text t = Ui(name, parent, x, y, 400, 60).AddComponent<Text>();
        t.text = text;
        t.gameObject.SetActive(active);
        return t;
    }

    static TextMeshProUGUI Tmp(string name, Transform parent, float x, float y, string text = "")
    {
        TextMeshProUGUI t = Ui(name, parent, x, y, 400, 60).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static GameObject Btn(string name, Transform parent, float x, float y, Action<GameObject> onClick, float w = 200, float h = 90)
    {
        GameObject go = Img(name, parent, x, y, w, h).gameObject;
        // The listener passes the button's own GameObject, so a handler such as a shop's buy
        // action can tell which button was pressed by its name.
        go.AddComponent<Button>().onClick.AddListener(() => onClick(go));
        return go;
    }

    static GameObject Btn(string name, Transform parent, float x, float y, Action onClick, float w = 200, float h = 90)
    {
        // Adapter for handlers that take no argument; the clicked object is dropped.
        return Btn(name, parent, x, y, go => onClick(), w, h);
    }

    static Animator Anim(GameObject go, string controller)
    {
        Animator a = go.AddComponent<Animator>();
        // The controller carries only a name.
        a.runtimeAnimatorController = new RuntimeAnimatorController { name = controller };
        return a;
    }

    // A popup: inactive, with the Animator whose controller WindowControl reads.
    // The jewel shop window of the map and of the game: a button per pack (named by its item id) and x.
    static GameObject JewelShop(Transform c, Action<GameObject> buy, Action<GameObject> close)
    {
        Transform shop = Win("objWindowJewelShop", c, "Window_LTR", "Jewel Shop");
        for (int i = 0; i < Packs.Length; i++) {
            string[] p = Packs[i].Split(':');
            // Pack buttons run 110 apart from y 260 down to -290 for the six packs.
            GameObject b = Btn(p[0], shop, 0, 260 - i * 110, buy, 500, 100);
            Tmp("jewels", b.transform, -120, 0, p[1]);
            Tmp("price", b.transform, 150, 0, p[2]);
        }
        // 260, 390 sits inside the top-right corner of the 620 by 880 window; every close button
        // here uses it.
        Btn("jewelshop_bnt_x", shop, 260, 390, () => close(shop.gameObject), 70, 70);
        return shop.gameObject;
    }

    static Transform Win(string name, Transform parent, string controller = "Window_LTR", string title = null)
    {
        // Every window is a 620 by 880 image, so its corner is at ±310, ±440.
        GameObject go = Img(name, parent, 0, 0, 620, 880).gameObject;
        Anim(go, controller);
        if (title != null) Tmp("txt_title", go.transform, 0, 380, title);
        // Windows start hidden; controllers open them.
        go.SetActive(false);
        return go.transform;
    }

    static Transform Canvas()
    {
        return Ui("Canvas", null, 0, 0, ScreenW, ScreenH).transform;
    }

    /// <summary>
    /// The MainCamera tag lets Camera.main find this camera; GameLoader passes false and gets no
    /// EventSystem, whose current instance is what the click command passes to uGUI buttons.
    /// </summary>
    static Camera SceneStart(bool input = true)
    {
        GameObject cam = Go("Main Camera", null, 0, 0);
        cam.transform.position = new Vector3(0, 0, -10);
        cam.tag = "MainCamera";
        Camera camera = cam.AddComponent<Camera>();
        // Half the canvas height, so one world unit equals one canvas unit vertically.
        camera.orthographicSize = ScreenH / 2;
        if (input) Go("EventSystem", null).AddComponent<EventSystem>();
        return camera;
    }

    static GameObject MissionPrefab(string name, params string[] extra)
    {
        GameObject root = Prefab(name);
        root.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        Img("item", root.transform, 0, 10, 78, 78);
        // The stage-select variant names its text count, the others point; show pairs it with the
        // sibling item's sprite name.
        Txt(name == "mission_stageselect" ? "count" : "point", root.transform, 0, -45);
        foreach (string e in extra) {
            // point_check is a hidden text on top of point; every other extra is a hidden 40 by 40
            // image at the lower right of the icon.
            if (e == "point_check") Txt(e, root.transform, 0, -45, "", false);
            else Img(e, root.transform, 30, -30, 40, 40, false);
        }
        return root;
    }

    static SettingManager Settings(Transform canvas, SocialManager social, Action<Transform> more)
    {
        // The settings menu sits in the bottom-left corner of the canvas.
        GameObject go = Ui("setting", canvas, -300, -580, 100, 100);
        Anim(go, "Setting_Menu");
        SettingManager sm = go.AddComponent<SettingManager>();
        sm.objAlpha = Overlay("setting_alpha", canvas);
        // Clicking the dimming layer toggles the menu as well, so a click outside the open menu
        // acts like the settings button.
        sm.objAlpha.AddComponent<Button>().onClick.AddListener(sm.ToggleMenu);
        Btn("bnt_setting", go.transform, 0, 0, sm.ToggleMenu, 90, 90);
        Transform menu = Go("menu", go.transform, 0, 110).transform;
        // Each sound or notification button holds a hidden disable image that SettingManager gets
        // as a field.
        sm.objMenuBGDisable = Img("disable", Btn("bnt_bgsound", menu, 0, 0, sm.ToggleBGSound, 80, 80).transform, 0, 0, 80, 80, false).gameObject;
        sm.objMenuEffectDisable = Img("disable", Btn("bnt_effectsound", menu, 0, 90, sm.ToggleEffectSound, 80, 80).transform, 0, 0, 80, 80, false).gameObject;
        sm.objMenuNotiDisable = Img("disable", Btn("bnt_notification", menu, 0, 180, sm.ToggleNotification, 80, 80).transform, 0, 0, 80, 80, false).gameObject;
        Btn("bnt_leaderboard", menu, 0, 270, social.ShowLeaderBoard, 80, 80);
        Btn("bnt_achievement", menu, 0, 360, social.ShowAchivements, 80, 80);
        Btn("bnt_contact", menu, 0, 450, social.ContactUs, 80, 80);
        // Menu slots are 90 apart from 0 to 450, so the scene's extra buttons start at 540.
        more(menu);
        return sm;
    }

    static SocialManager Social()
    {
        return Go("SocialManager", null).AddComponent<SocialManager>();
    }

    // ---------------------------------------------------------------- 0 GameLoader
    static void BuildGameLoader()
    {
        SceneStart(false);
        Go("GameLoader", null).AddComponent<GameLoader>();
    }

    // ---------------------------------------------------------------- 1 Title
    static void BuildTitle()
    {
        SceneStart();
        Transform c = Canvas();
        Img("bg", c, 0, 0, ScreenW, ScreenH);
        SocialManager social = Social();
        TitleController tc = Go("TitleController", null).AddComponent<TitleController>();
        FileFromS3DonwLoader s3 = Go("FileFromS3DonwLoader", null).AddComponent<FileFromS3DonwLoader>();
        // The URL set by HostProgram.Boot has trailing slashes trimmed before "/games/" is added,
        // so one or many slashes give exactly one; an unset variable leaves just "/games/".
        s3.HostPath = (Environment.GetEnvironmentVariable("RIVER_SERVER_URL") ?? "").TrimEnd('/') + "/games/";
        s3.attProperty = "Maps";
        tc.objTitleObjects = new[] { Anim(Img("logo", c, 0, 330, 560, 300).gameObject, "Title_Logo"), Anim(Img("monkey", c, 0, 40, 400, 400).gameObject, "Title_Monkey") };
        tc.txtVersion = Txt("txtVersion", c, 260, -610);
        tc.objPlayBnt = Btn("objPlayBnt", c, 0, -260, tc.StartStageSelect, 320, 130);
        tc.bntGuest = Btn("bntGuest", c, 0, -420, tc.FBLogin, 320, 100);
        // The jewel bonus badge is a child of the guest button, so it moves and hides with it.
        tc.objPlusJewelsFB = Img("objPlusJewelsFB", tc.bntGuest.transform, 150, 40, 80, 50).gameObject;
        Txt("txtPlusJewels", tc.objPlusJewelsFB.transform, 0, 0, "+20");
        // Placed exactly where bntGuest is.
        tc.bntLogout = Btn("bntLogout", c, 0, -420, tc.FaceBookLogout, 320, 100);

        Transform w = Win("objWindowExit", c, "Window_UTD");
        Txt("txtMessage", w, 0, 100, "Do you want to quit the game?");
        Btn("exit_bnt_yes", w, -130, -200, tc.GameExit);
        Btn("exit_bnt_no", w, 130, -200, () => tc.WindowClose(w.gameObject));
        tc.objWindowExit = w.gameObject;

        tc.objWindowFacebookFail = MessageWindow(c, tc, "objWindowFacebookFail", "fbfail_bnt_ok", "Facebook login failed. Please try again.");
        tc.objWindowNetworkFail = MessageWindow(c, tc, "objWindowNetworkFail", "networkfail_bnt_ok", "Please check your network connection.");
        tc.objWindowSupport = MessageWindow(c, tc, "objWindowSupport", "support_bnt_x", "Need help? Contact us.");
        // Extra action buttons sit at y -100, above the close button MessageWindow puts at -250.
        Btn("support_bnt_contact", tc.objWindowSupport.transform, 0, -100, social.ContactUs);
        tc.objWindowUpdate = MessageWindow(c, tc, "objWindowUpdate", "update_bnt_x", "A new version is available. Please update the game.");
        Btn("update_bnt_update", tc.objWindowUpdate.transform, 0, -100, social.ConnectEstablish);

        GameObject loading = Overlay("objWindowLoading", c);
        Txt("txtLoading", loading.transform, 0, 0, "Loading...");
        tc.objWindowLoading = loading;
    }

    static GameObject MessageWindow(Transform c, TitleController tc, string name, string close, string message)
    {
        Transform w = Win(name, c, "Window_UTD");
        Txt("txtMessage", w, 0, 100, message);
        // The close lambda captures this window, so each close button shuts only its own window.
        Btn(close, w, 0, -250, () => tc.WindowClose(w.gameObject));
        return w.gameObject;
    }

    // ---------------------------------------------------------------- 4 Loading
    static void BuildLoading()
    {
        SceneStart();
        Transform c = Canvas();
        LoadingScreenManager m = Go("LoadingScreenManager", null).AddComponent<LoadingScreenManager>();
        string[] tips = {
            "Match 3 or more fruits of the same colour.",
            "Reach every goal before you run out of moves.",
            "Moves left at the end of a stage turn into bonus points.",
            "Boosters unlock as you reach higher stages."
        };
        // Tips are built hidden at one spot, then renamed tip1 to tip4 below, since Txt gave them
        // all the name tip.
        m.objTips = Array.ConvertAll(tips, t => Txt("tip", c, 0, -400, t, false).gameObject);
        for (int i = 0; i < tips.Length; i++) m.objTips[i].name = "tip" + (i + 1);
        m.objShowObjs = Go("objShowObjs", c, 0, -300);
        Txt("txtLoading", m.objShowObjs.transform, 0, 80, "Loading...");
        m.objHand = Img("objHand", m.objShowObjs.transform, -45, 0, 80, 80).gameObject;
        // The loading label and hand start hidden under one parent, so they show and hide
        // together.
        m.objShowObjs.SetActive(false);
        m.fadeOverlay = Img("fadeOverlay", c, 0, 0, ScreenW, ScreenH, false);
        m.waitOnLoadEnd = 1f;
        m.fadeDuration = 0.3f;
        m.loadSceneMode = LoadSceneMode.Single;
        m.loadThreadPriority = ThreadPriority.Normal;
    }

    // ---------------------------------------------------------------- 2 StageSelect
    static readonly float[] PathX = { -1.2f, -0.6f, 0f, 0.6f, 1.2f, 0.6f, 0f, -0.6f, -1.2f, -0.6f, 0f, 0.6f };

    static GameObject StagePrefab(string name, float mirror)
    {
        GameObject root = Prefab(name);
        root.AddComponent<SpriteRenderer>().sprite = Spr(name, 512);
        Transform levels = Go("levels", root.transform).transform;
        for (int k = 0; k < 12; k++) {
            // Levels climb 0.8 apart from y 0.4, so level01 is at 0.4 and level12 at 9.2; "D2"
            // pads the names to two digits.
            GameObject level = Go("level" + (k + 1).ToString("D2"), levels, mirror * PathX[k], 0.4f + 0.8f * k);
            level.AddComponent<SpriteRenderer>().sprite = Spr("level_node");
            Go("txtLevel", level.transform, 0, -0.05f).AddComponent<TextMeshPro>();
            Transform star = Go("star", level.transform, 0, 0.35f).transform;
            for (int s = 1; s <= 3; s++) {
                // Stars sit at x -0.2, 0 and 0.2, each with a hidden active child holding the lit
                // sprite.
                GameObject st = Go("star" + s, star, (s - 2) * 0.2f, 0);
                st.AddComponent<SpriteRenderer>().sprite = Spr("star_off");
                GameObject on = Go("active", st.transform);
                on.AddComponent<SpriteRenderer>().sprite = Spr("star_on");
                on.SetActive(false);
            }
            GameObject btn = Go("btn", level.transform);
            btn.AddComponent<SpriteRenderer>().sprite = Spr("level_open");
            Anim(btn, "LevelButton");
            // The map button is a GUIButton with an empty event; the click command sends it mouse
            // messages, addressed as levelNN/btn.
            btn.AddComponent<GUIButton>().events = new UnityEngine.Events.UnityEvent();
        }
        return root;
    }

    static void BuildStageSelect()
    {
        Camera camera = SceneStart();
        // An orthographic size of 5 makes the map view 10 units high, against which InView and the
        // click scaling both work.
        camera.orthographicSize = 5;
        MapCamera mapCamera = camera.gameObject.AddComponent<MapCamera>();
        mapCamera.Camera = camera;
        Transform c = Canvas();
        SocialManager social = Social();
        SelectController sc = Go("SelectController", null).AddComponent<SelectController>();
        sc.mapCamera = mapCamera;
        sc.selectState = SelectState.Select;
        sc.GapfoStages = 10;
        sc.animationSpeed = 1;
        sc.objParentStages = Go("Stages", null).transform;
        // Both stages share one builder, mirrored for the beach, and Asset makes them once per
        // Register.
        sc.objStages = new[] { Asset("stage_forest", () => StagePrefab("stage_forest", 1)), Asset("stage_beach", () => StagePrefab("stage_beach", -1)) };
        sc.objComingSoon = Asset("comingsoon", () => {
            GameObject soon = Prefab("comingsoon");
            Go("txtComingSoon", soon.transform, 0, 3).AddComponent<TextMeshPro>().text = "Coming soon";
            return soon;
        });
        sc.objCursorPoint = Go("cursor", null);
        sc.objCursorPoint.AddComponent<SpriteRenderer>().sprite = Spr("cursor");
        sc.myPicture = Go("myPicture", sc.objCursorPoint.transform, 0, 0.5f);
        sc.myPicture.AddComponent<SpriteRenderer>();
        sc.myPicture.SetActive(false);
        sc.sprite_alpha = Go("sprite_alpha", null);
        sc.sprite_alpha.AddComponent<SpriteRenderer>().sprite = Spr("alpha");
        sc.sprite_alpha.SetActive(false);
        // Names must stay in the order of MissionSprites.
        sc.mission_sprite = Sprites(MissionSprites);
        sc.objJewel = Asset("jewel", () => {
            GameObject jewel = Prefab("jewel");
            jewel.AddComponent<RectTransform>().sizeDelta = new Vector2(40, 40);
            jewel.AddComponent<Image>().sprite = Spr("jewel", 40);
            return jewel;
        });

        // top bar and side buttons (kept off the map's centre column, where the level buttons are)
        sc.heartIcon = Img("heartIcon", c, -290, 590, 70, 70).gameObject;
        sc.heartCountObj = Txt("txtHeartCount", sc.heartIcon.transform, 0, 0);
        sc.heartTimeObj = Txt("txtHeartTime", c, -190, 590);
        Btn("heart_bnt_plus", c, -110, 590, sc.OnMenuClicked, 50, 50);
        sc.imgJewel = Img("imgJewel", c, 110, 590, 60, 60).gameObject;
        sc.txtJewels = Txt("txtJewels", c, 200, 590);
        Btn("gocurrent", c, 290, -580, sc.OnMenuClicked, 90, 90);
        sc.alpha_window = Overlay("alpha_window", c);

        Transform play = Win("objWindowPlay", c, "Window_UTD");
        Tmp("txtStageNumber", play, 0, 320);
        sc.play_stars = new GameObject[3];
        // The three stars sit at x -110, 0 and 110, the middle one raised to 200.
        for (int i = 0; i < 3; i++) sc.play_stars[i] = Img("star" + (i + 1), play, (i - 1) * 110, i == 1 ? 200 : 180, 90, 90, false).gameObject;
        Btn("play_bnt_play", play, 0, -260, sc.OnMenuClicked, 260, 110);
        Btn("play_bnt_x", play, 260, 390, sc.OnMenuClicked, 70, 70);
        sc.objWindowPlay = play.gameObject;

        Transform end = Win("objWindowEnd", c, "Window_LTR", "Exit");
        Txt("txtMessage", end, 0, 100, "Do you want to go back to the title?");
        Btn("exit_bnt_exit", end, 0, -200, sc.OnMenuClicked);
        Btn("exit_bnt_x", end, 260, 390, () => sc.WindowClose(end.gameObject), 70, 70);
        sc.objWindowEnd = end.gameObject;

        sc.objWindowJewelShop = JewelShop(c, sc.BuyItem, sc.WindowClose);

        Transform heart = Win("objWindowChargeHeart", c, "Window_LTR", "More Lives");
        // Entries are "name:price"; buttons land at x -190, 0 and 190 with the price text below.
        string[] hearts = { "5hearts:9", "10hearts:16", "20hearts:28" };
        for (int i = 0; i < hearts.Length; i++) {
            string[] h = hearts[i].Split(':');
            Tmp("price", Btn(h[0], heart, (i - 1) * 190, 60, sc.BuyHearts, 170, 200).transform, 0, -70, h[1]);
        }
        Btn("heart_bnt_get", heart, 0, -200, sc.OnMenuClicked);
        Btn("heart_bnt_shop", heart, 0, -310, () => sc.WindowOpen(sc.objWindowJewelShop));
        Btn("heart_bnt_x", heart, 260, 390, sc.OnMenuClicked, 70, 70);
        sc.objWindowChargeHeart = heart.gameObject;
        Btn("jewel_bnt_plus", c, 280, 590, () => sc.WindowOpen(sc.objWindowJewelShop), 50, 50);

        Transform more = Win("objWindowMoregames", c, "Window_LTR", "More Games");
        Transform links = Go("links", more).transform;
        // Every link button is placed at the origin of links.
        foreach (string g in MoreGames) Btn(g, links, 0, 0, social.ConnectMoreGame, 400, 400);
        Btn("moregames_bnt_x", more, 260, 390, () => sc.WindowClose(more.gameObject), 70, 70);
        sc.objWindowMoregames = more.gameObject;
        Btn("bnt_moregames", c, 290, -300, () => sc.WindowOpen(more.gameObject), 90, 90);

        Transform invite = Win("objWindowInvite", c, "Window_LTR", "Invite Friends");
        GameObject tg = Img("toggleSelectAll", invite, -200, 300, 60, 60).gameObject;
        Toggle toggle = tg.AddComponent<Toggle>();
        // The toggle passes itself rather than its new value to FBFriendManager.Instance.
        toggle.onValueChanged.AddListener(on => FBFriendManager.Instance.SetSelectAll(toggle));
        Go("friends", invite, 0, 0);
        Btn("invite_bnt_invite", invite, 0, -300, social.InviteFriends);
        Btn("invite_bnt_x", invite, 260, 390, () => sc.WindowClose(invite.gameObject), 70, 70);
        sc.objWindowInvite = invite.gameObject;
        Btn("bnt_invite", c, 290, -160, () => sc.WindowOpen(invite.gameObject), 90, 90);

        Transform rate = Win("objWindowRateus", c, "Window_UTD", "Rate Us");
        Txt("txtMessage", rate, 0, 100, "Enjoying the game? Please rate us!");
        Btn("rateus_bnt_rate", rate, 0, -200, social.ConnectEstablish);
        Btn("rateus_bnt_x", rate, 260, 390, () => sc.WindowClose(rate.gameObject), 70, 70);
        sc.objWindowRateus = rate.gameObject;

        Transform starter = Win("objWindowStarterPack", c, "Window_UTD", "Starter Pack");
        Txt("txtMessage", starter, 0, 100, "50 jewels and 3 each of spoon, cane and pudding");
        Tmp("price", Btn("start_pack", starter, 0, -200, sc.BuyItem, 260, 110).transform, 0, 0, "$4.99");
        Btn("starterpack_bnt_x", starter, 260, 390, () => sc.WindowClose(starter.gameObject), 70, 70);
        sc.objWindowStarterPack = starter.gameObject;
        sc.bntStarterPack = Btn("bntStarterPack", c, 290, 420, () => sc.WindowOpen(starter.gameObject), 90, 90);

        Transform ach = Win("objWindowAchievements", c, "Window_LTR", "Achievements");
        Transform contents = Go("contents", Go("scrollrect", ach).transform).transform;
        // One entry for each integer from 0 up to the value of AchievementType.none, named by the
        // enum's ToString and placed 150 apart from y 280.
        for (int i = 0; i < (int)AchievementType.none; i++) {
            Transform e = Img(((AchievementType)i).ToString(), contents, 0, 280 - i * 150, 560, 140).transform;
            Slider slider = Ui("Slider", e, 0, -30, 300, 20).AddComponent<Slider>();
            slider.minValue = 0;
            slider.maxValue = 1;
            Transform stars = Go("stars", e, -220, 0).transform;
            for (int s = 1; s <= 3; s++) Img("enabled", Img("star" + s, stars, (s - 2) * 40, 0, 36, 36).transform, 0, 0, 36, 36, false);
            GameObject entry = e.gameObject;
            // The lambda captures the entry object, so ClaimAchievements learns which
            // achievement's claim was pressed; the button starts hidden.
            Btn("bnt_claim", e, 220, 0, () => sc.ClaimAchievements(entry), 120, 70).SetActive(false);
            Img("completed", e, 220, 0, 120, 70, false);
            Img("innerbg_small", e, 0, -30, 320, 30);
            Tmp("description", e, 0, 30);
            Tmp("txtProcess", e, 0, -30);
            Tmp("txtJewels", e, 220, 40);
        }
        Btn("achievements_bnt_x", ach, 260, 390, () => sc.WindowClose(ach.gameObject), 70, 70);
        sc.objWindowAchievements = ach.gameObject;
        GameObject achBnt = Btn("bnt_achievements", c, 290, -440, () => sc.WindowOpen(ach.gameObject), 90, 90);
        // A hidden badge on the achievements button's corner.
        sc.objAchievementsNoti = Img("objAchievementsNoti", achBnt.transform, 30, 30, 30, 30, false).gameObject;

        // The map's settings menu gets one extra slot, for rating.
        Settings(c, social, menu => Btn("bnt_rate", menu, 0, 540, social.ConnectEstablish, 80, 80));
        sc.objWindowLoading = Overlay("objWindowLoading", c);
        Txt("txtLoading", sc.objWindowLoading.transform, 0, 0, "Loading...");
    }

    // ---------------------------------------------------------------- 3 Game
    static GameObject PuzzlePrefab(string name)
    {
        GameObject root = Prefab("puzzle_" + name);
        root.AddComponent<RectTransform>().sizeDelta = new Vector2(78, 78);
        ItemVisual("item", root.transform);
        Txt("point", root.transform, 0, 0, "", false);
        root.AddComponent<ItemObject>();
        return root;
    }

    static GameObject ItemVisual(string name, Transform parent)
    {
        GameObject item = Img(name, parent, 0, 0, 78, 78).gameObject;
        item.tag = "items";
        Anim(item, "Puzzle");
        return item;
    }

    static GameObject Effect(string name, Transform parent, float w, float h, string controller = null)
    {
        if (parent == null && prefabs.ContainsKey(name)) return prefabs[name];
        GameObject go = parent == null ? prefabs[name] = Prefab(name) : Go(name, parent);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        go.AddComponent<Image>().sprite = Spr(name, Math.Min(w, h));
        Anim(go, controller ?? "Effect");
        go.SetActive(parent == null);
        return go;
    }

    static void BuildGame()
    {
        Camera camera = SceneStart();
        Transform c = Canvas();
        SocialManager social = Social();
        Map map = Go("Map", null).AddComponent<Map>();
        UIManager ui = Go("UIManager", null).AddComponent<UIManager>();
        GamePlay gp = Go("GamePlay", null).AddComponent<GamePlay>();
        gp.mainCamera = camera;
        gp.currentLevel = 1;
        // These values are inspector settings that GamePlay reads at run time.
        gp.ItemKindCount = 6;
        gp.normalScore = 500;
        gp.bonusScore3Puzzle = 500;
        gp.bonusScore4Puzzle = 1500;
        gp.bonusScoreCrossPuzzle = 2500;
        gp.bonusScore5Puzzle = 5000;
        gp.Scale_ItemX = gp.Scale_ItemY = 1;
        gp.Scale_ObstacleX = gp.Scale_ObstacleY = 1;
        gp.Scale_Mission_ItemX = gp.Scale_Mission_ItemY = 0.6f;
        gp.Scale_BackGroundX = gp.Scale_BackGroundY = 1;
        gp.Scale_Effect_ItemX = gp.Scale_Effect_ItemY = 1;
        // Square size in canvas units; the 624 and 234 effect sizes below are 8 × 78 and 3 × 78.
        gp.SQUARE_WIDTH = gp.SQUARE_HEIGHT = 78;
        gp.MAP_INIT_X = gp.MAP_INIT_Y = -276;
        gp.ItemDragThresholdX = gp.ItemDragThresholdY = 30;
        gp.ItemMoveSpeed = 0.2f;
        gp.ItemDropSpeed = 0.25f;
        gp.ItemRemoveAnimationTime = 0.2f;
        gp.ItemConbineGapTime = 0.1f;
        gp.SquareRemoveAnimationTime = 0.3f;
        gp.SmoothMovingGapTime = 0.02f;
        gp.BonusAnimationTime = 0.5f;
        gp.EffectLineTime = 0.5f;
        gp.Effect4AnimationGapTime = 0.3f;
        gp.Effect5AnimationGapTime = 0.3f;
        gp.Effect5AnimationTime = 0.8f;
        gp.EffectSpoonItemTime = 0.5f;
        gp.EffectBagItemTime = 0.5f;
        gp.SufflingTime = 0.5f;
        gp.GetPointTime = 0.3f;
        gp.NoMoreMatchTime = 1.5f;
        gp.timeHintNextMove = gp.timeMaxHintNextMove = 5;
        gp.timeRandomMove = 3;
        gp.timeOutRandomMove = 5;
        // The drop style is stored as the enum value's name.
        gp.ItemDropStyle = Map.DropStyle.diagonal.ToString();
        gp.FPS = 60;
        gp.neighborPointProbability = 30;
        gp.maxPointPerItem = 5;

        // background: a large picture placed at a random offset inside its frame
        Transform frame = Ui("bg_frame", c, 0, 0, ScreenW, ScreenH).transform;
        gp.imgBackGround = Img("imgBackGround", frame, 0, 0, 1000, 1600);

        // the board (at the origin, scale 1: square positions are screen positions)
        Transform board = Go("board", c).transform;
        gp.prefab_square = Go("squares", board).transform;
        gp.prefab_items = Go("items", board).transform;
        gp.prefab_obstacle = Go("obstacles", board).transform;
        gp.prefab_effects = Go("effects", board).transform;
        gp.prefab_happytime = Go("happytime", board).transform;
        // Six units larger than a square, so it frames the selected square.
        gp.outline_cursor = Img("outline_cursor", board, 0, 0, 84, 84, false).gameObject;
        gp.spritePuzzle = Sprites("red", "orange", "yellow", "green", "blue", "violet", "crocodile", "lava", "bag", "lava_mission");
        gp.spriteSquare = Sprites("square_none", "square_normal", "square_frozen");
        // One prefab for each ItemType value from 0 to 8, named puzzle_ plus the enum name.
        gp.puzzleObjects = new GameObject[9];
        for (int i = 0; i < 9; i++) {
            ItemType type = (ItemType)i;
            gp.puzzleObjects[i] = Asset("puzzle_" + type, () => PuzzlePrefab(type.ToString()));
        }
        gp.obstracleObjects = new GameObject[3];
        for (int i = 0; i < 3; i++) {
            // Three obstacle layers, crocodile_1 to crocodile_3, tagged items like the puzzle
            // pieces.
            string name = "crocodile_" + (i + 1);
            gp.obstracleObjects[i] = Asset(name, () => {
                GameObject layer = Prefab(name);
                layer.AddComponent<RectTransform>().sizeDelta = new Vector2(78, 78);
                layer.AddComponent<Image>().sprite = Spr(name);
                layer.tag = "items";
                Anim(layer, "Puzzle");
                return layer;
            });
        }
        gp.tileObjects = new[] { Asset("square", () => {
            GameObject tile = Prefab("square");
            tile.AddComponent<RectTransform>().sizeDelta = new Vector2(78, 78);
            tile.AddComponent<Image>();
            // Entries are "name:x:y"; the eight hidden 12 by 12 edge marks sit at ±39, half a
            // square, on each side and corner.
            string[] edges = { "left:-39:0", "right:39:0", "up:0:39", "down:0:-39", "leftdown:-39:-39", "lefttop:-39:39", "rightdown:39:-39", "righttop:39:39" };
            foreach (string e in edges) {
                string[] p = e.Split(':');
                Img(p[0], tile.transform, float.Parse(p[1]), float.Parse(p[2]), 12, 12, false);
            }
            return tile;
        }) };
        // Effects with no parent become shared active prefabs cached by name; the others are fresh
        // inactive children of the board on every load.
        gp.particleList = new[] {
            Effect("explosion_puzzle", null, 120, 120),
            Effect("explosion_4_horizen", board, 624, 78), Effect("explosion_4_vertical", board, 78, 624),
            Effect("explosion_3x3_1", board, 234, 234), Effect("explosion_3x3_2", board, 234, 234), Effect("explosion_3x3_3", board, 234, 234),
            Effect("explosion_5", board, 624, 624),
            Effect("happytime_back", null, 78, 78), Effect("happytime_move", null, 100, 100)
        };
        // The booster effects use their own animator controllers instead of Effect.
        gp.paticleItems = new[] { Effect("effect_spoon", board, 150, 150, "Item_Spoon"), Effect("effect_cane", board, 150, 150, "Item_Cane"), Effect("effect_pudding", board, 234, 234, "Item_Pudding") };

        // top bar: goals, moves, score gauge and stars
        Go("top_info_mission", c, 60, 520);
        Tmp("txtMovesLabel", c, -290, 560, "MOVES");
        ui.txtLimitAmount = Tmp("txtLimitAmount", c, -290, 510);
        Txt("txtStageLabel", c, 290, 560, "STAGE");
        ui.txtStageNumber = Txt("txtStageNumber", c, 290, 510);
        ui.sliderGuage = Ui("sliderGuage", c, 0, 610, 500, 30).AddComponent<Slider>();
        ui.sliderGuage.minValue = 0;
        ui.sliderGuage.maxValue = 100;
        gp.MissionStarFill = Img("fill", ui.sliderGuage.transform, 0, 0, 500, 30).gameObject;
        gp.MissionStar = new GameObject[3];
        // Stars sit at x = 250 × (i + 1) / 3 - 250, that is about -166.7, -83.3 and 0 on the
        // gauge, which runs from -250 to 250.
        for (int i = 0; i < 3; i++) gp.MissionStar[i] = Img("star" + (i + 1), ui.sliderGuage.transform, 250 * (i + 1) / 3f - 250, 0, 40, 40, false).gameObject;
        ui.txtMapInfo = Txt("txtMapInfo", c, 0, -630, "", false);

        // boosters
        gp.bntItems = new Button[Boosters.Length];
        for (int i = 0; i < Boosters.Length; i++) {
            // Booster groups sit 160 apart: x -240, -80, 80 and 240.
            GameObject group = Go(Boosters[i], c, -240 + 160 * i, -520);
            // Substring(5) drops the item_ prefix, giving bnt_spoon and so on; ItemMode receives
            // the whole group, not the button.
            gp.bntItems[i] = Btn("bnt_" + Boosters[i].Substring(5), group.transform, 0, 0, () => gp.ItemMode(group), 110, 110).GetComponent<Button>();
            // Built after the button and the same size, so it lies over it within the group.
            Img("locking", group.transform, 0, 0, 110, 110);
            Img("bg_count", group.transform, 40, -40, 44, 44);
            Tmp("count", group.transform, 40, -40);
            Tmp("txtlocklevel", group.transform, 0, -10);
        }
        // In the same order as Boosters.
        ui.spriteItems = Sprites("spoon", "cane", "pudding", "plus1");

        ui.imgNoMatchMore = Img("imgNoMatchMore", c, 0, 0, 500, 150, false).gameObject;
        Txt("txtNoMatch", ui.imgNoMatchMore.transform, 0, 0, "No more matches! Shuffling...");
        gp.objCombo = Img("combo", c, 0, 300, 400, 150, false).gameObject;
        Anim(gp.objCombo, "Combo");
        ui.alpha_item = Overlay("alpha_item", c);
        ui.alpha_window = Overlay("alpha_window", c);

        Transform goal = Win("objWindowGoal", c, "Window_UTD", "GOAL");
        ui.objWindowGoal = goal.gameObject;

        Transform fail = Win("objWindowFail", c, "Window_LTR");
        Tmp("txt_stage", fail, 0, 380);
        Txt("txtMessage", fail, 0, 200, "Out of moves!");
        // Every fail-window button goes to gp.Clicked with itself as the argument.
        Btn("fail_bnt_retry", fail, -130, -250, gp.Clicked);
        Btn("fail_bnt_endgame", fail, -130, -250, gp.Clicked);
        Tmp("price", Btn("fail_bnt_move5", fail, 130, -250, gp.Clicked).transform, 0, 0, "+5 moves: 9");
        Btn("fail_bnt_x", fail, 260, 390, gp.Clicked, 70, 70);
        ui.objWindowFail = fail.gameObject;

        Transform end = Win("objWindowEnd", c, "Window_LTR", "Pause");
        Txt("txtMessage", end, 0, 100, "Do you want to end this stage?");
        Btn("end_bnt_playon", end, -130, -200, gp.Clicked);
        Btn("exit_bnt_exit", end, 130, -200, gp.Clicked);
        Btn("end_bnt_x", end, 260, 390, gp.Clicked, 70, 70);
        ui.objWindowEnd = end.gameObject;

        Transform success = Win("objWindowSuccess", c, "Window_UTD");
        Tmp("txt_stage", success, 0, 380);
        Txt("txt_score", success, 0, 100);
        Txt("txt_percent", success, 0, 30);
        Btn("success_bnt_replay", success, -180, -250, gp.Clicked, 160, 90);
        Btn("success_bnt_share", success, 0, -250, gp.Clicked, 160, 90);
        Btn("success_bnt_next", success, 180, -250, gp.Clicked, 160, 90);
        ui.objWindowSuccess = success.gameObject;

        ui.objWindowJewelShop = JewelShop(c, ui.BuyJewels, ui.WindowClose);

        Transform buy = Win("objWindowItemBuy", c, "Window_LTR");
        Tmp("txt_title", buy, 0, 380);
        Img("img_Items", buy, 0, 200, 150, 150);
        Tmp("txt_description", buy, 0, 50);
        Img("imgJewel", buy, -60, -80, 50, 50);
        Tmp("txt_jewel", buy, 20, -80);
        // The price text starts empty.
        Tmp("price", Btn("bnt_buy", buy, 0, -250, ui.BuyItem, 260, 110).transform, 0, 0);
        Btn("itembuy_bnt_x", buy, 260, 390, () => ui.WindowClose(buy.gameObject), 70, 70);
        ui.objWindowItemBuy = buy.gameObject;

        Transform tutorial = Win("objWindowToturial", c, "Window_LTR", "Boosters");
        Transform list = Go("item_list", tutorial).transform;
        for (int i = 0; i < Boosters.Length; i++) {
            // Entries are named without the item_ prefix, 160 apart from y 250.
            Transform entry = Img(Boosters[i].Substring(5), list, 0, 250 - i * 160, 560, 140).transform;
            Tmp("name", entry, 0, 40);
            Tmp("description", entry, 0, -20);
        }
        Btn("tutorial_bnt_x", tutorial, 260, 390, () => ui.WindowClose(tutorial.gameObject), 70, 70);
        ui.objWindowToturial = tutorial.gameObject;

        // A plain image rather than a Win, so this panel has no Animator and no title; it starts
        // hidden.
        GameObject test = Img("objWindowMETestResult", c, 0, 0, 620, 880, false).gameObject;
        gp.txtMETestCount = Tmp("txtMETestCount", test.transform, 0, 100);
        gp.txtMEWinCount = Tmp("txtMEWinCount", test.transform, 0, 0);
        gp.txtMEPercent = Tmp("txtMEPercent", test.transform, 0, -100);
        ui.objWindowMETestResult = test;

        // The game's settings menu gets help at slot 540 and exit at 630, which open the booster
        // tutorial and the pause window.
        Settings(c, social, menu => {
            Btn("bnt_help", menu, 0, 540, () => ui.WindowOpen(tutorial.gameObject), 80, 80);
            Btn("bnt_exit", menu, 0, 630, () => ui.WindowOpen(end.gameObject), 80, 80);
        });
        ui.objWindowLoading = Overlay("objWindowLoading", c);
        Txt("txtLoading", ui.objWindowLoading.transform, 0, 0, "Loading...");
    }
}
