// The start program: does the Unity player's part and no more. It registers each scene that the code
// loads with the root objects that scene holds, loads the first scene and runs the engine stand-in's
// frame loop, reading typed commands from standard input in place of touch:
//   list | click <button name> | type <input name> <text> | call <object> <Component>.<Method> [argument]
//   (an object name with spaces in quotes) | mouse <x> <y> (the pointer's screen position: what is dragged
//   follows it) | wait <seconds> | quit
// click taps the screen there (Input sees the primary button go down): on a button it presses it, on an
// object with pointer handlers it gives them the touch, elsewhere (an input blocker...) it is only the touch.
// call presses a handler that Unity's editor would wire in a prefab (a persistent call): a public method of
// one of the object's components, with no argument or one of a basic type or enum.
// The game's components are found by name in the Game assembly, so that the program builds while some of
// them are still pending; a scene object whose component isn't built says so on the console.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FRAME = 1f / 30f;

    // Scene name -> its root objects, each "object name: component, component". The battle and the village hold
    // the shared tooltip (a non-embedded Tooltip on its own canvas, which Tooltip.Get() hands out).
    static readonly (string scene, string[] roots)[] Scenes =
    {
        // The start scene's debug box is a root object of its own (DebugCanvasManager keeps it with DontDestroyOnLoad).
        ("StartScene", new[] { "StartSceneManager: StartSceneManager", "debugCanvas: DebugCanvasManager" }),
        ("real_start_scene", new[] { "StartSceneManager: StartSceneManager" }),
        ("SocialAccountCheck", new[] { "SocialAccountCheck: SocialAccountCheckManager" }),
        ("CustomSettings", new string[0]),
        // The developer's scenes: the dev start (LoginManager.DevStart) holds DevStartManager and DevTutorialProgress (which
        // finds DevStartManager); the battle tester (DevStartManager.BattleTesterButton) holds BattleTesterSceneManager;
        // the Android test scene (DevStartManager.AndroidTestScene) holds nothing that the code finds.
        ("TestBattleSetup", new[] { "DevStartManager: DevStartManager", "DevTutorialProgress: DevTutorialProgress" }),
        ("BattleTester", new[] { "BattleTesterSceneManager: BattleTesterSceneManager" }),
        ("Example", new string[0]),
        ("LoginScene", new[] { "LoginManager: LoginManager", "SafeZoneManager: SafeZoneManager" }),
        // The battle's scene, from the "scene_battle" bundle (PreBattleClearManager loads it): its camera and the
        // managers that the scene holds (their Instance/Get is set in Awake).
        ("battle", new[] { "Main Camera: Camera", "BattleManager: BattleManager", "BattleUI: Canvas, CanvasScaler, CanvasGroup, BattleUIManager",
            "BattleOverManager: BattleOverManager", "DialogueManager: DialogueManager", "BattleTextManager: BattleTextManager",
            "Tooltip: RectTransform, Canvas, Tooltip", "IntroManager: IntroManager" }),
        // The village's scene, from the "scene_village" bundle (PostBattleClearManager loads it).
        // "Parent/Prefab: components" is an instance of that prefab under a root object, inactive as a menu waiting in
        // the scene until it is opened: the village's menus are MenuManager's children named by their menu type.
        ("village", new[] { "Main Camera: Camera", "VillageManager: VillageManager", "MenuManager: MenuManager", "CameraManager: CameraManager", "AlertManager: AlertManager", "Canvas: Canvas", "RewardTooltip: RewardTooltip",
            "Tooltip: RectTransform, Canvas, Tooltip", "EventSystem: EventSystem",
            "MenuManager/Menu_GuildHub: menu_GuildHub", "MenuManager/Menu_Guild: menu_Guild", "MenuManager/Menu_GuildMembers: menu_GuildMembers",
            "MenuManager/Menu_GuildGods: menu_GuildGods", "MenuManager/Menu_GuildGifts: menu_GuildGifts", "MenuManager/Menu_RewardSequence: RewardSequenceScreen",
            "MenuManager/Menu_Pvp: menu_Pvp", "MenuManager/Menu_PvpVersusMenu: menu_PvpVersusMenu", "MenuManager/Menu_PvpBattleLogs: menu_PvpBattleLogs",
            "MenuManager/Menu_PvpBattleStats: menu_PvpBattleStats", "MenuManager/Menu_PvpLeaderboard: menu_PvpLeaderboard",
            "MenuManager/Menu_UnitBorrowing: menu_UnitBorrowing", "MenuManager/Menu_ShareUnits: Menu_ShareUnits", "MenuManager/Menu_Friends: menu_Friends",
            "MenuManager/Menu_DraftDungeon: menu_DraftDungeon", "MenuManager/Menu_Tower: menu_Tower",
            "MenuManager/Menu_DailyDungeon: menu_DailyDungeon",
            "MenuManager/Menu_HeroSummoner: menu_HeroSummoner", "MenuManager/Menu_GachaPortal: menu_GachaPortal",
            "MenuManager/Menu_Resupply: Menu_Resupply", "MenuManager/Menu_EventGachaBox: menu_GachaBox", "MenuManager/Menu_EventTieredGacha: Menu_TieredGacha",
            "VillageEffects: VillageEffects", "Canvas:", "MenuManager/Menu_HeroGrid: menu_HeroGrid", "MenuManager/Menu_HeroCollection: menu_HeroCollections",
            "MenuManager/Menu_HeroInfo: Menu_HeroInfo",
            "MenuManager/Menu_Shop: menu_Shop", "MenuManager/Menu_ShopBuyFailed: menu_ShopBuyFailed",
            "MenuManager/Menu_ShopPackPreview: menu_ShopPackPreview", "MenuManager/Menu_CurrencyFlyer: Menu_CurrencyFlyer",
            "MenuManager/Menu_OutOfCoins: menu_OutOfCoins", "MenuManager/Menu_OutOfCrowns: menu_OutOfCrowns",
            "MenuManager/Menu_OutOfKitsuneChips: menu_OutOfKitsuneChips", "MenuManager/Menu_FeatureShop: menu_FeatureShop",
            "MenuManager/Menu_Mail: menu_Mail", "MenuManager/Menu_DailyGoalsAndAchievements: menu_DailyGoalsAndAchievements",
            "MenuManager/Menu_DailyQuests: menu_DailyGoalsAndAchievements",
            "MenuManager/Menu_SideQuests: menu_SideQuests",
            "MenuManager/Menu_ShowRewards: menu_ShowRewards",
            "MenuManager/Menu_Map: menu_Map", "MenuManager/Menu_OutOfPVEStamina: menu_OutOfPVEStamina",
            "MenuManager/Menu_ReceiveRewards: menu_ReceiveRewards", "MenuManager/Menu_UserLevelPopup: menu_UserLevelPopup", "MenuManager/HeroSelect: menu_HeroGrid", "MenuManager/GuildHub: menu_GuildHub",
            "MenuManager/Menu_PlayerProfile: menu_PlayerProfile", "MenuManager/Menu_AccountName: menu_AccountName",
            "MenuManager/Menu_Options02: menu_Options02", "MenuManager/Menu_Options: lorvoVio.menu_Options",
            "AdMobButton: AdMobButton", "MenuManager/Menu_AdmobPopUp: menu_AdMobViewer",
            // the coins that fly from a guild donation (DonationsPopup) or a friend's coin to the top bar
            "CurrencyExplosionManager: CurrencyExplosionManager", "CurrencyIcon: UI.UITranslateToAnimationHandler, Image",
            // The developer menus (no MenuType: a dev button opens one with its GameMenu.OpenMenu).
            "MenuManager/Menu_DevItemsAndCurrency: menu_DevItemsAndCurrency", "MenuManager/Menu_DevTalents: menu_DevTalents",
            "MenuManager/Menu_DevGear: menu_DevGear", "MenuManager/Menu_DevVip: menu_DevVip", "MenuManager/Menu_DevAdUnits: menu_DevAdUnits",
            "MenuManager/Menu_DevDebugLogs: menu_DevDebugLogs", "MenuManager/Menu_DevLifetimeAwards: menu_DevLifetimeAwards",
            "MenuManager/Menu_DevHelpshift: menu_DevHelpshift", "MenuManager/Menu_DevPurchasing: menu_DevPurchasing",
            "MenuManager/Menu_DevWeChat: menu_DevWeChat" }),
    };

    // Arrays that a scene object holds with one slot per value of an enum: VillageManager's menus by MenuType.
    static readonly (string component, string field, string enumType)[] Slots =
    {
        ("VillageManager", "m_GameMenus", "VillageManager+MenuType"),
    };

    // Serialized references that the game's scenes and prefabs leave empty (no blank object is made for them):
    // a tooltip button's own tooltip is an optional override of the scene's shared one (Tooltip.Get()), which a
    // prefab can't point at.
    static readonly (string component, string field)[] Empty =
    {
        ("TooltipButton", "m_UseSpecificTooltip"),
    };

    // Prefab name (as Resources or a bundle loads it) -> the game components it holds.
    static readonly (string prefab, string[] components)[] Prefabs =
    {
        ("PopupCanvas", new[] { "PopupManager" }),
        // StartSceneManager.introTutorialPrefab: the intro tutorial with its scripted steps.
        ("IntroTutorial", new[] { "IntroTutorialManager", "TutorialData" }),
        // The village model ("village model asset name") with its environment.
        ("village_model", new[] { "VillageEnvironmentManager" }),
        // menu_HeroSummoner.expandListItemPrefab: a summon key of the summoner's key list.
        ("ExpandListItem", new[] { "expandListItem_SummonKey" }),
        // The intro battle's map (GSMap assetName) and character models (GSCharacter resourceName).
        ("map_2000", new[] { "RailManager" }),
        // CharIndicatorManager.indicatorPrefab: the ring under a character.
        ("Indicator", new[] { "CharIndicator", "Billboard" }),
        // TeamPanel.skillPrefab: a skill of the character shown in the bottom panel.
        ("Skill", new[] { "TeamPanelSkill" }),
        ("hero_1", new[] { "BattleChar", "DeathEffects2", "Animator", "CapsuleCollider" }),
        ("hero_2", new[] { "BattleChar", "DeathEffects2", "Animator", "CapsuleCollider" }),
        ("enemy_101", new[] { "BattleChar", "DeathEffects2", "Animator", "CapsuleCollider" }),
        ("enemy_102", new[] { "BattleChar", "DeathEffects2", "Animator", "CapsuleCollider" }),
        ("hero_3", new[] { "BattleChar", "DeathEffects2", "Animator", "CapsuleCollider" }),
    };

    // Registers the scenes and prefabs with the engine stand-in (the tests call it too).
    public static void Register()
    {
        foreach (var (prefab, components) in Prefabs)
            StandIn.RegisterPrefab(prefab, components);
        foreach (var (component, field) in Empty)
            StandIn.RegisterEmpty(component, field);
        foreach (var (scene, roots) in Scenes)
            StandIn.RegisterScene(scene, () => { foreach (var r in roots) Build(scene, r); });
    }

    static void Main(string[] args)
    {
        Register();
        StandIn.LoadFirstScene(args.Length > 0 ? args[0] : "StartScene");
        StandIn.Run(1f, FRAME);

        while (true)
        {
            Console.Write("> ");
            var line = Console.ReadLine();
            // Leaving is the player's quit: OnApplicationQuit, and PlayerPrefs are written.
            if (line == null || line.Trim() == "quit") { Application.Quit(); return; }
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            switch (parts[0])
            {
                case "list": List(); break;
                case "wait":
                    StandIn.Run(parts.Length > 1 && float.TryParse(parts[1], out var s) ? s : 1f, FRAME);
                    break;
                case "click":
                    var button = Find<Button>(Arg(parts, 1));
                    if (button != null)
                    {
                        // the finger goes down on the button first, and the click comes after
                        StandIn.Tap(button.gameObject);
                        StandIn.RunFrame(FRAME);
                        try { button.Press(); }
                        catch (Exception e) { Debug.LogException(e); } // as Unity logs a handler's exception
                        StandIn.Run(0.5f, FRAME);
                    }
                    else if (Tap(Arg(parts, 1))) StandIn.Run(0.5f, FRAME);
                    else Console.WriteLine("no active button named '" + Arg(parts, 1) + "'");
                    break;
                case "call":
                    // An object name with spaces goes in quotes: call "name with spaces" Component.Method
                    var quoted = line.Trim().Substring(4).Trim();
                    var callee = quoted.StartsWith("\"") && quoted.IndexOf('"', 1) > 0 ? quoted.Substring(1, quoted.IndexOf('"', 1) - 1) : Arg(parts, 1);
                    var rest = (callee == Arg(parts, 1) ? Arg(parts, 2) : quoted.Substring(callee.Length + 2).Trim()).Split(' ', 2);
                    Console.WriteLine(Call(callee, rest[0], rest.Length > 1 ? rest[1] : null));
                    StandIn.Run(0.5f, FRAME);
                    break;
                case "mouse":
                    StandIn.MoveMouse(parts.Length > 1 && float.TryParse(parts[1], out var mx) ? mx : 0f, parts.Length > 2 && float.TryParse(parts[2], out var my) ? my : 0f);
                    break;
                case "type":
                    var input = Find<InputField>(parts.Length > 1 ? parts[1] : "");
                    if (input == null) Console.WriteLine("no active input named '" + Arg(parts, 1) + "'");
                    else { input.ActivateInputField(); input.text = Arg(parts, 2); input.DeactivateInputField(); StandIn.RunFrame(FRAME); }
                    break;
                default:
                    Console.WriteLine("commands: list, click <button name>, type <input name> <text>, call <object> <Component>.<Method> [argument], mouse <x> <y>, wait <seconds>, quit");
                    break;
            }
            if (Application.quitRequested) { Console.WriteLine("host: the game quit"); return; }
        }
    }

    static string Arg(string[] parts, int i) => parts.Length > i ? parts[i] : "";

    static void Build(string scene, string root)
    {
        var name = root.Split(':')[0].Trim();
        var types = root.Substring(name.Length + 1).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToArray();
        if (name.Contains('/'))
        {
            var (parent, prefab) = (name.Split('/')[0], name.Split('/')[1]);
            StandIn.RegisterPrefab(prefab, types);
            var child = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab), StandIn.RootObjects(true).First(r => r.name == parent).transform);
            child.name = prefab;
            child.SetActive(false);
            return;
        }
        var go = new GameObject(name);
        if (name == "Main Camera") go.tag = "MainCamera"; // as Unity's scenes hold their camera
        foreach (var typeName in types)
        {
            var type = Type.GetType(typeName + ", Game") ?? typeof(Camera).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            if (type == null) Console.WriteLine("host: " + scene + ": " + typeName + " is not built yet");
            else StandIn.Fill(go.AddComponent(type));
            foreach (var slot in Slots.Where(x => x.component == typeName))
            {
                var f = type.GetField(slot.field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                f.SetValue(go.GetComponent(type), Array.CreateInstance(f.FieldType.GetElementType(), Enum.GetValues(Type.GetType(slot.enumType + ", Game")).Length));
            }
        }
    }

    // A button or input by its object's name ("name#2": the second of that name, in list order), or a button
    // by the text on it.
    static T Find<T>(string name) where T : Component
    {
        var all = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();
        var (n, nth) = Nth(name);
        return all.Where(c => c.gameObject.name == n).Skip(nth - 1).FirstOrDefault()
            ?? all.FirstOrDefault(c => string.Equals(Label(c), name, StringComparison.OrdinalIgnoreCase));
    }

    static (string, int) Nth(string name)
    {
        int hash = name.LastIndexOf('#');
        return hash > 0 && int.TryParse(name.Substring(hash + 1), out var nth) && nth > 0 ? (name.Substring(0, hash), nth) : (name, 1);
    }

    // A touch on an object that takes pointer events itself (a list row, a tooltip): down, up, click ("name#2" as above).
    static bool Tap(string name)
    {
        var (n, nth) = Nth(name);
        var target = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject)
            .Where(g => g.name == n && g.GetComponents<Component>().Any(c => c is UnityEngine.EventSystems.IEventSystemHandler)).Skip(nth - 1).FirstOrDefault();
        StandIn.Tap(target);
        if (target == null)
        {
            // elsewhere (an input blocker, a backdrop) a touch is only the touch
            var spot = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<Transform>()).FirstOrDefault(t => t.gameObject.name == name);
            if (spot != null) Console.WriteLine("tapped " + name);
            return spot != null;
        }
        StandIn.RunFrame(FRAME); // the finger's down frame comes before the row's up and click, as a button's does
        var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        try
        {
            foreach (var c in target.GetComponents<Component>().OfType<UnityEngine.EventSystems.IPointerDownHandler>().ToArray()) c.OnPointerDown(data);
            foreach (var c in target.GetComponents<Component>().OfType<UnityEngine.EventSystems.IPointerUpHandler>().ToArray()) c.OnPointerUp(data);
            foreach (var c in target.GetComponents<Component>().OfType<UnityEngine.EventSystems.IPointerClickHandler>().ToArray()) c.OnPointerClick(data);
        }
        catch (Exception e) { Debug.LogException(e); }
        return true;
    }

    static string Label(Component c) => c.GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t));

    // The game's components on an object (not the engine's or the UI's stand-ins).
    static string GameComponents(GameObject go) =>
        string.Join(", ", go.GetComponents<Component>().Where(c => c.GetType().Assembly.GetName().Name == "Game").Select(c => c.GetType().Name));

    static string Call(string objectName, string target, string argument)
    {
        var dot = target.LastIndexOf('.');
        if (dot < 1) return "call: give <object> <Component>.<Method> [argument]";
        var (name, nth) = Nth(objectName);
        var objects = StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).Where(g => g.name == name).ToArray();
        // none active: an inactive one, as a persistent call reaches an inactive target (a dev menu waiting to be opened)
        if (objects.Length == 0) objects = StandIn.RootObjects(true).SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).Where(g => g.name == name).ToArray();
        if (objects.Length == 0) return "no active object named '" + objectName + "'";
        var component = objects.SelectMany(g => g.GetComponents<Component>()).Where(c => c.GetType().Name == target.Substring(0, dot)).Skip(nth - 1).FirstOrDefault();
        if (component == null) return "'" + objectName + "' has no component " + target.Substring(0, dot);
        var methods = component.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
            .Where(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == (argument == null ? 0 : 1))
            .OrderByDescending(m => Depth(m.DeclaringType)).ToArray(); // a method hidden by one of a derived class: the derived one, as Unity picks
        foreach (var m in methods)
        {
            object[] args = new object[0];
            if (argument != null)
            {
                var type = m.GetParameters()[0].ParameterType;
                try { args = new[] { type.IsEnum ? Enum.Parse(type, argument, true) : Convert.ChangeType(argument, type, System.Globalization.CultureInfo.InvariantCulture) }; }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { continue; }
            }
            try { m.Invoke(component, args); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return "called " + component.GetType().Name + "." + m.Name;
        }
        return component.GetType().Name + " has no public " + target.Substring(dot + 1) + " taking " + (argument == null ? "no argument" : "'" + argument + "'");
    }

    static int Depth(Type t) => t == null ? 0 : 1 + Depth(t.BaseType);

    static void List()
    {
        foreach (var root in StandIn.RootObjects())
        {
            Console.WriteLine(root.name + (GameComponents(root) is string rc && rc.Length > 0 ? " (" + rc + ")" : ""));
            foreach (var g in root.GetComponentsInChildren<Transform>().Select(t => t.gameObject).Where(g => g != root && GameComponents(g).Length > 0))
                Console.WriteLine("  object " + g.name + " (" + GameComponents(g) + ")");
            foreach (var t in root.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
                Console.WriteLine("  text   " + t.gameObject.name + ": " + t.text);
            foreach (var i in root.GetComponentsInChildren<InputField>())
                Console.WriteLine("  input  " + i.gameObject.name + ": " + i.text);
            foreach (var b in root.GetComponentsInChildren<Button>())
                Console.WriteLine("  button " + b.gameObject.name + (Label(b) is string l ? " [" + l + "]" : "") + (b.IsInteractable() ? "" : " (not interactable)"));
        }
    }
}
