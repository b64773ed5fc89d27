// The first scene (the objects that hold the game's singletons and settings), the "Menu" scene and
// the Resources prefabs that UIManager.Init loads (UI/Panels/*, UI/Popups/*).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Managers;
using Game.UI;
using Lean;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Every prefab here is built in full before B.Live or EngineHost.RegisterResource receives it:
/// B.Live finishes the prefab and instantiates a copy, so a change made to the prefab afterwards
/// would not reach the live objects.
/// </summary>
static class MenuScenes
{
    // Every clip id the code plays (AudioManager.PlayMusic / PlaySfx / UIButton.SfxId).
    static readonly string[] Music = { "game_theme_3" };
    /// <summary>
    /// Each id becomes a blank clip through B.Clip, which caches clips by name, and the clips land
    /// in _sfxClips in the order listed here.
    /// </summary>
    static readonly string[] Sfx =
    {
        "menu_click", "menu_change_ball", "take_sphere", "boost_start", "boost_spike", "lose", "clash_spikes", "clash_balls",
        "clash_floor", "acceleration_loop", "boost_magnet_loop", "boost_armor_loop", "boost_invisible_loop",
    };

    /// <summary>
    /// Runs once, before any scene load. The Menu scene is registered only after the singleton
    /// holders are live, and the view prefabs are registered last.
    /// </summary>
    public static void First()
    {
        var gtm = B.Prefab(typeof(GameThreadManager));
        // The EventSystem is a child of the GameThreadManager object, so both come alive in the
        // same B.Live call.
        B.Under(B.Prefab(typeof(EventSystem), "EventSystem"), gtm);
        B.Live(gtm);
        var audio = B.Prefab(typeof(AudioManager));
        // B.Set turns the sequence of clips into the field's array or list type. It has to run
        // before B.Live so that the live AudioManager's Awake sees the clips.
        B.Set(audio.GetComponent<AudioManager>(), "_musicClips", Music.Select(B.Clip));
        B.Set(audio.GetComponent<AudioManager>(), "_sfxClips", Sfx.Select(B.Clip));
        B.Live(audio);
        var splash = B.Prefab(typeof(SplashPanelManager), "SplashScreenCanvas");
        // The splash panel object only gets a Canvas because it is added here; once it has one,
        // Program.Screen lists it as a root.
        B.Add<Canvas>(splash);
        B.Live(splash);
        B.Live(B.Prefab(typeof(TutorialManager)));
        B.Live(B.Prefab(typeof(DebugCallback)));
        B.Live(B.Prefab(typeof(DebugLogger)));
        Canvas();
        EngineHost.RegisterScene("Menu", Menu);
        RegisterViews();
    }

    /// <summary>
    /// Every call builds a new prefab and a new live copy, so the first scene, the menu and the
    /// game each get their own root canvas.
    /// </summary>
    public static GameObject Canvas() => B.Live(B.Prefab(typeof(Canvas), "Canvas"));

    static void Menu()
    {
        var canvas = Canvas();
        // The skybox material is cached under the name "Skybox", so every menu load assigns the
        // same blank material.
        RenderSettings.skybox = B.Material("Skybox");
        B.Live(B.Prefab(typeof(LeanTouch)));
        var menu = B.Prefab(typeof(UIMenuController), "Menu");
        var ctl = menu.GetComponent<UIMenuController>();
        var bar = B.Get<MenuNavigationBar>(ctl, "_menuNavigationBar").gameObject;
        // Bar items carry the BarItemId tags, grouped under the parents the transitions slide.
        var groups = new Dictionary<string, GameObject>();
        var items = new Dictionary<string, UIBarItem>();
        // Only the literal (const) public static fields of BarItemId are taken. Each one becomes a
        // UIBarItem whose Tag is the constant's value, so the cast to int needs the constants to
        // be ints.
        foreach (var f in typeof(BarItemId).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
        {
            // This decides the parent group. BACK goes to BarLeft, MONEY and RATING go to
            // BarMiddle, and every other id goes to BarRight.
            string g = f.Name switch { "BACK" => "BarLeft", "MONEY" or "RATING" => "BarMiddle", _ => "BarRight" };
            // A group object is created the first time an item needs it, so groups with no items
            // never exist.
            if (!groups.ContainsKey(g)) groups[g] = B.Empty(g, bar);
            var item = B.Add<UIBarItem>(B.Empty(f.Name, groups[g]));
            item.Tag = (int)f.GetValue(null);
            items[f.Name] = item;
            // Only these three items get a LiteButton. The lookups below read it from MONEY and
            // SETTINGS and also index RATING, so BarItemId must define all three.
            if (f.Name is "BACK" or "MONEY" or "SETTINGS") B.Add<LiteButton>(item.gameObject);
        }
        B.Set(bar.GetComponent<MenuNavigationBar>(), "_items", items.Values);
        B.Set(ctl, "_moneyBtn", items["MONEY"].GetComponent<LiteButton>());
        B.Set(ctl, "_settingsBtn", items["SETTINGS"].GetComponent<LiteButton>());
        // The labels are moved under their bar items so that they show and hide along with them.
        B.Under(B.Get<Text>(ctl, "_moneyLabel").gameObject, items["MONEY"].gameObject);
        B.Under(B.Get<Text>(ctl, "_ratingLabel").gameObject, items["RATING"].gameObject);
        // The showcase: the ball and its fake trail inside the container the skin change slides.
        var box = B.Get<GameObject>(ctl, "_ballContainer");
        // B.Set drops the blank that the placeholder had put in this field, and the new object
        // sits inside _ballContainer, so it moves when the container slides.
        B.Set(ctl, "_ballRenderer", B.Add<MeshRenderer>(B.Empty("Ball", box)));
        B.Set(ctl, "_fakeTrailRenderer", B.Add<TrailRenderer>(B.Empty("FakeTrail", box)));
        B.Live(menu, canvas);
    }

    // Resources prefab path -> the concrete Transition on the view's object (the view type is the
    // last path part).
    static readonly (string path, string transition)[] Views =
    {
        ("Panels/LobbyPanel", "LobbyTransition"), ("Panels/MarketPanel", "MarketTransition"),
        ("Panels/QuestPanel", "QuestTransition"), ("Panels/BankPanel", "BankTransition"),
        ("Panels/SummaryStatsPanel", "SummaryStatsTransition"), ("Panels/MatchStatsPanel", "MatchStatsTransition"),
        ("Panels/QuestCompletePanel", "QuestCompleteTransition"), ("Panels/KilledByPanel", "KilledByTransition"),
        ("Panels/RoundOverPanel", "RoundOverTransition"), ("Panels/SettingsPanel", "SettingsPTransition"),
        ("Popups/AlertPopup", "AlertTransition"), ("Popups/ConfirmPopup", "ConfirmTransition"),
        ("Popups/AdPopup", "AdTransition"), ("Popups/RoundCompletePopup", "RoundCompleteTransition"),
        ("Popups/GameSettingsPopup", "GameSettingsTransition"),
    };

    // Buttons that are also image toggles (read through GetComponent by their views).
    static readonly (string field, System.Type toggle)[] Toggles =
    {
        ("_userStatsBtn", typeof(ButtonImageToggle)), ("_bestRateBtn", typeof(ButtonImageToggle)),
        ("_qualityBtn", typeof(ButtonImageToggle)), ("_musicBtn", typeof(ButtonDoubleImageToggle)),
        ("_soundBtn", typeof(ButtonDoubleImageToggle)),
    };

    /// <summary>
    /// The view type is the last part of the path, and B.T needs exactly one game type with that
    /// name. For example, "Panels/BankPanel" builds a BankPanel prefab that has a BankTransition.
    /// </summary>
    static void RegisterViews()
    {
        foreach (var (path, transitionType) in Views)
        {
            var go = B.Prefab(path.Split('/')[1]);
            var view = go.GetComponent<UIView>();
            var transition = B.Add(go, B.T(transitionType));
            B.Set(view, "_uiTransition", transition);
            foreach (var (field, toggle) in Toggles)
                if (B.Has(view, field)) B.Add(B.Get<Component>(view, field).gameObject, toggle);
            if (B.Has(transition, "_rootTransform"))
            {
                // A popup's dialog slides and fades as one: its parts sit in the root, which has the CanvasGroup.
                var root = B.Get<RectTransform>(transition, "_rootTransform");
                // ToList takes a snapshot of the children before any are reparented. Every child
                // except the root moves into the root, keeping its local layout.
                foreach (var child in go.transform.Cast<Transform>().Where(c => c != root).ToList()) child.SetParent(root, false);
                var group = B.Add<CanvasGroup>(root.gameObject);
                if (B.Has(transition, "_rootCanvasGroup")) B.Set(transition, "_rootCanvasGroup", group);
            }
            switch (view)
            {
                case BankPanel bank:
                    // The same four items feed both _items and _rectItems, so index i in one list
                    // refers to the same item in the other.
                    var bankItems = Enumerable.Range(1, 4).Select(i => B.Under(B.Prefab(typeof(UIBankItem), "BankItem" + i), go)).ToList();
                    B.Set(bank, "_items", bankItems.Select(i => i.GetComponent<UIBankItem>()));
                    B.Set(transition, "_rectItems", bankItems.Select(i => i.GetComponent<RectTransform>()));
                    break;
                case RoundOverPanel round:
                    var rate = B.Get<RectTransform>(round, "_bestRateRect").gameObject;
                    // RateItems is a settable member, so it is assigned directly rather than
                    // through B.Set. The items are placed inside _bestRateRect so they show and
                    // hide with it.
                    round.RateItems = Enumerable.Range(1, 4).Select(i => B.Under(B.Prefab(typeof(UILeaderboardRateItem), "RateItem" + i), rate)
                        .GetComponent<UILeaderboardRateItem>()).ToArray();
                    break;
                case LobbyPanel:
                    B.Under(B.Get<Text>(view, "_nicknamePlaceholder").gameObject, B.Get<InputField>(view, "_nicknameInput").gameObject);
                    break;
                case QuestPanel:
                    // When the pointer goes up on the content root, OnSkinPointerUp is called on
                    // the page control. Program.Pointer sends PointerUp to every active
                    // EventTrigger.
                    PointerWire.Add(B.Get<RectTransform>(view, "_contentRoot").gameObject, B.Get<UIPageControl>(view, "_pageControl"), EventTriggerType.PointerUp, "OnSkinPointerUp");
                    break;
                case SummaryStatsPanel:
                    PointerWire.Add(B.Get<RectTransform>(view, "_rateContentRoot").gameObject, B.Get<UIPageControl>(view, "_pageControl"), EventTriggerType.PointerUp, "OnSkinPointerUp");
                    break;
            }
            // The key becomes, for example, "UI/Popups/AlertPopup", and B.Done finishes the prefab
            // once before it is stored.
            EngineHost.RegisterResource("UI/" + path, B.Done(go));
        }
    }
}

// Stands in for an EventTrigger entry wired in the editor: on Awake it adds the entry that calls
// target.method(eventData); being a serialized component, it follows Instantiate like the editor's.
public class PointerWire : MonoBehaviour
{
    /// <summary>
    /// These fields are public and serialized, so Instantiate copies the wiring to each live copy
    /// before its Awake runs.
    /// </summary>
    public Component target;
    public string method;
    public EventTriggerType type;

    public static void Add(GameObject go, Component target, EventTriggerType type, string method)
    {
        var w = go.AddComponent<PointerWire>();
        (w.target, w.type, w.method) = (target, type, method);
    }

    void Awake()
    {
        var trigger = GetComponent<EventTrigger>() ?? gameObject.AddComponent<EventTrigger>();
        // The method is looked up by name among public methods when Awake runs. The listener
        // passes only the event data, so the method must take exactly one parameter.
        var m = target.GetType().GetMethod(method);
        // Each PointerWire adds its own entry, so several wires on one object share a single
        // EventTrigger.
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(d => m.Invoke(target, new object[] { d }));
        trigger.triggers.Add(entry);
    }
}
