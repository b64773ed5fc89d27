// The builders' toolbox: prefabs made of blank placeholders (EngineHost.Placeholder), plus the few
// generic rules for what a placeholder cannot know (components that must sit together, item prefabs,
// array lengths, views animated by DOTween, objects that start hidden).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class B
{
    const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Type[] GameTypes = typeof(Game.UI.UIView).Assembly.GetTypes();

    public static Type T(string name) => GameTypes.Single(t => t.Name == name);

    // A prefab (it never runs) carrying the component, its serialized references filled with blanks.
    public static GameObject Prefab(Type t, string name = null) => EngineHost.Placeholder(t, name ?? t.Name, asPrefab: true);
    public static GameObject Prefab(string type, string name = null) => Prefab(T(type), name);
    public static GameObject Empty(string name, GameObject parent = null) => Under(Prefab(typeof(RectTransform), name), parent);

    public static GameObject Under(GameObject go, GameObject parent)
    {
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A live copy of a finished prefab, as loading a scene makes its objects (Awake runs now).
    public static GameObject Live(GameObject prefab, GameObject parent = null)
    {
        Finish(prefab);
        var go = Object.Instantiate(prefab);
        go.name = prefab.name;
        return Under(go, parent);
    }

    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
            if (t.GetField(name, Inst) is FieldInfo f) return f;
        throw new MissingFieldException(name);
    }

    static IEnumerable<FieldInfo> Serialized(Type t)
    {
        for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(Inst))
                if (!f.IsInitOnly && (f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField))))
                    yield return f;
    }

    public static bool Has(object o, string field)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType) if (t.GetField(field, Inst) != null) return true;
        return false;
    }

    public static T Get<T>(object o, string field) => (T)Field(o.GetType(), field).GetValue(o);

    static GameObject GoOf(object o) => o as GameObject ?? (o as Component)?.gameObject;

    static bool Inside(GameObject go, GameObject root)
    {
        for (var t = go.transform; t != null; t = t.parent) if (t.gameObject == root) return true;
        return false;
    }

    // Sets a serialized field (arrays and lists from any sequence); the blank the placeholder had put
    // there, a child object that nothing else needs, goes away.
    public static void Set(Component c, string field, object value)
    {
        var f = Field(c.GetType(), field);
        var old = GoOf(f.GetValue(c));
        if (value is IEnumerable seq && f.FieldType != typeof(string) && !f.FieldType.IsInstanceOfType(value))
        {
            var items = seq.Cast<object>().ToList();
            var elem = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
            var arr = Array.CreateInstance(elem, items.Count);
            for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
            value = f.FieldType.IsArray ? arr : Activator.CreateInstance(f.FieldType, arr);
        }
        f.SetValue(c, value);
        if (old != null && old != c.gameObject && old != GoOf(value) && Inside(old, c.gameObject))
            Object.DestroyImmediate(old);
    }

    // Adds a component; a game component gets its serialized component and sprite references filled
    // with blanks.
    public static Component Add(GameObject go, Type t)
    {
        var c = go.GetComponent(t) ?? go.AddComponent(t);
        if (t.Assembly == typeof(Object).Assembly) return c;
        foreach (var f in Serialized(t))
            if (f.GetValue(c) is var v && (v is Object o ? o != null : v != null)) continue;
            else if (f.FieldType == typeof(Sprite)) f.SetValue(c, Sprite(f.Name));
            else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                f.SetValue(c, Under(Prefab(f.FieldType, f.Name), go).GetComponent(f.FieldType));
        return c;
    }

    public static T Add<T>(GameObject go) where T : Component => (T)Add(go, typeof(T));

    // Each blank asset is made once per name, as a project has one asset per name.
    static readonly Dictionary<(Type, string), Object> Assets = new();
    static A Asset<A>(string name, Func<A> make) where A : Object
    {
        if (!Assets.TryGetValue((typeof(A), name), out var a)) { a = make(); a.name = name; Assets[(typeof(A), name)] = a; }
        return (A)a;
    }
    public static Sprite Sprite(string name) => Asset(name, () => UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100));
    public static Material Material(string name) => Asset(name, () => new Material((Shader)null));
    public static AudioClip Clip(string name) => Asset(name, () => AudioClip.Create(name, 1, 1, 44100, false));
    public static IEnumerable<string> Skins => Enumerable.Range(1, 9).Select(i => "ball" + i);

    // What a placeholder cannot know, by rule: components that work only together, ...
    static readonly (string has, Type needs)[] Needs =
    {
        ("ButtonImageToggle", typeof(Button)), ("ButtonDoubleImageToggle", typeof(Button)), ("Button", typeof(Image)),
        ("UIPageItem", typeof(Image)),
        ("GroundBoomFx", typeof(MeshRenderer)), ("MassEffect", typeof(MeshRenderer)),
    };
    // ... renderers have a material, views animate with DOTween, ...
    // ... the component each item prefab carries (pages are empty prefabs), ...
    static readonly Dictionary<string, string> ItemOf = new()
    {
        ["MarketPanel"] = "UIMarketItem", ["QuestPanel"] = "UIQuestItem", ["SummaryStatsPanel"] = "UITopStatItem",
        ["QuestCompletePanel"] = "UIQuestCompleteItem", ["UIPageControl"] = "UIPageItem",
        ["LeaderboardPanel"] = "UILeaderboardItem", ["BankPanel"] = "UIBankItem",
    };
    // ... the fields only the game sets at run time (their blanks would act as real objects), ...
    static readonly string[] Runtime = { "lastRequestItem", "uiNicknameItem", "magnetBeamFx", "target", "playerTransform", "reflectionBox", "ParentNode", "sourceCamera" };
    // ... the objects that a view shows and hides together, inside their container, ...
    static readonly (string type, string container, string[] fields)[] Groups =
    {
        ("SummaryStatsPanel", "_userStatsRect", new[] { "_gamesLabel", "_killsLabel", "_maxMassLabel", "_mealsLabel", "_magnetLabel", "_rockLabel", "_shieldLabel", "_stealthLabel" }),
        ("RoundOverPanel", "_userStatsRect", new[] { "_leaderboardIcon", "_learedboardPositionLabel", "_ratingCurrentLabel", "_ratingGainedLabel", "_currencyCurrentLabel", "_currencyGainedLabel" }),
        ("RoundOverPanel", "_bestRateRect", new[] { "_separatorRect", "_ratingInfoScore", "_massInfoScore", "_killsInfoScore" }),
        ("UIMarketItem", "_buyConfirmPanel", new[] { "_cancelSkinBtn", "_confirmSkinBtn" }),
        ("UIBankItem", "_buyBtn", new[] { "_buyHintLabel" }),
    };
    // ... and the objects that start hidden.
    static readonly string[] Hidden =
    {
        "_buyConfirmPanel", "_buyBtn", "_splashPanel", "hudPanel", "boostsPanel", "settingsPanel", "beam",
        "_shieldBuff", "_spikesBuff", "_magnetBuff", "_massBuff",
    };

    static readonly HashSet<GameObject> Finished = new();

    public static void Finish(GameObject root)
    {
        if (!Finished.Add(root)) return;
        foreach (var c in root.GetComponentsInChildren<Component>(true))
        {
            string type = c.GetType().Name;
            if (ItemOf.TryGetValue(type, out var item))
            {
                Set(c, "_itemPrefab", Done(Prefab(item)).transform);
                if (Has(c, "_contentPrefab")) Set(c, "_contentPrefab", Empty("Page").transform);
            }
            if (Has(c, "_ballImages")) Set(c, "_ballImages", Skins.Select(Sprite));
            foreach (var (t, container, fields) in Groups)
                if (t == type) foreach (var f in fields) Under(GoOf(Get<object>(c, f)), GoOf(Get<object>(c, container)));
            foreach (var f in Serialized(c.GetType()))
                if (GoOf(f.GetValue(c)) is not GameObject go || go == c.gameObject) continue;
                else if (Runtime.Contains(f.Name) && Inside(go, c.gameObject)) Set(c, f.Name, null);
                else if (Hidden.Contains(f.Name)) go.SetActive(false);
        }
        foreach (var c in root.GetComponentsInChildren<Component>(true))
        {
            Need(c);
            if (c is Game.UI.UIView v) v.UiAnimationType = EUIAnimationType.DoTween;
            if (c is Renderer r && r.sharedMaterial == null) r.sharedMaterial = Material(c.name);
        }
    }

    static void Need(Component c)
    {
        foreach (var (has, needs) in Needs)
            if (c.GetType().Name == has && c.GetComponent(needs) == null) Need(Add(c.gameObject, needs));
    }

    public static GameObject Done(GameObject prefab) { Finish(prefab); return prefab; }
}
