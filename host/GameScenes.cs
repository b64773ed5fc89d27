// The "Game" scene (LevelController with its pooled prefabs, the HUD of UIGameController, the
// orbit camera, Lean Touch) and the level scene that the stand-in bundle names ("Arena").
using System.Linq;
using Game.Actors;
using Game.Buffs;
using Game.Components;
using Game.Level;
using Game.Pawns;
using Game.UI;
using Game.Vfx;
using Garmerel.Log;
using Garmerel.Log.Widget;
using Lean;
using UnityEngine;
using UnityEngine.UI;

static class GameScenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("Game", Game);
        EngineHost.RegisterScene("Arena", Arena);
    }

    internal static GameObject _level;

    static void Game()
    {
        var canvas = MenuScenes.Canvas();
        B.Live(B.Prefab(typeof(LeanTouch)));
        _level ??= Level();
        var ui = B.Live(Hud(), canvas);
        B.Set(_level.GetComponent<LevelController>(), "uiGameController", ui.GetComponent<UIGameController>());
        B.Live(_level);
    }

    // The level's prefab is made once (the Player constructor reads the game library, so not before
    // it is loaded); each load instantiates it.
    static GameObject Level()
    {
        var go = B.Prefab(typeof(LevelController));
        var level = go.GetComponent<LevelController>();
        var cam = level.camController.gameObject;
        cam.name = "Main Camera";
        cam.tag = "MainCamera";
        B.Set(level.camController, "cam", B.Add<Camera>(cam));
        B.Set(level, "playerPrefab", Player());
        B.Set(level, "uiNicknameItemPrefab", Prefab<UINicknameItem>(typeof(LookAtCamera)));
        B.Set(level, "groundBoomFx", Prefab<GroundBoomFx>());
        B.Set(level, "magnetBeamFx", Prefab<MagnetBeamFx>());
        B.Set(level, "sparksFx", Prefab<ParticleSystem>());
        B.Set(level, "sparksFloorFx", Prefab<ParticleSystem>());
        B.Set(level, "mapMarkerPrefab", Prefab<Image>());
        foreach (var meal in new[] { "energyPrefab", "giriaPrefab", "magnetPrefab", "firePrefab", "shieldPrefab", "stealthPrefab" })
        {
            var m = B.Prefab(typeof(Meal), meal.Replace("Prefab", ""));
            B.Add<MeshRenderer>(m.GetComponent<Meal>().body.gameObject);
            B.Set(level, meal, B.Done(m));
        }
        B.Set(level, "_ballSkins", B.Skins.Select(B.Material));
        return B.Done(go);
    }

    static GameObject Prefab<T>(params System.Type[] more) where T : Component
    {
        var go = B.Prefab(typeof(T));
        foreach (var t in more) B.Add(go, t);
        return B.Done(go);
    }

    // The player: the ball (collider, renderer with the skin and the local reflection, visibility
    // controller) inside the rotating root, its trail, and the buff effects, hidden until applied.
    static GameObject Player()
    {
        var go = B.Prefab(typeof(Player));
        var p = go.GetComponent<Player>();
        var ball = p.ball.gameObject;
        B.Add<SphereCollider>(ball);
        B.Set(p, "bodyRenderer", B.Add<MeshRenderer>(ball));
        B.Set(p, "localReflection", B.Add<LocalReflection>(ball));
        B.Add<PlayerVisibilityController>(ball);
        B.Set(p, "body", ball);
        B.Set(p, "uiNicknameItem", null);
        B.Set(p, "magnetBeamFx", null);
        return B.Done(go);
    }

    // The HUD: labels inside the panels that show and hide them, and the debug HUD (ping, tick,
    // memory, screen, host widgets, draggable) that wakes with the HUD.
    static GameObject Hud()
    {
        var go = B.Prefab(typeof(UIGameController), "GameUI");
        var ui = go.GetComponent<UIGameController>();
        foreach (var f in new[] { "massLabel", "levelLifetimeLabel", "_nicknameLabel" })
            B.Under(B.Get<Component>(ui, f).gameObject, ui.hudPanel);
        foreach (var f in new[] { "boostLabel", "boostIcon", "boostTimeImage" })
            B.Under(B.Get<Component>(ui, f).gameObject, ui.boostsPanel);
        foreach (var f in new[] { "_swipeBtn", "_splitScreenBtn" })
            B.Under(B.Get<Component>(ui, f).gameObject, ui.settingsPanel.gameObject);
        B.Set(ui, "touchMarkerImage", B.Add<Image>(ui.touchMarker.gameObject));
        B.Set(ui, "stickjawImage", B.Add<Image>(ui.stickjaw.gameObject));
        var debug = B.Under(B.Prefab(typeof(HUDNode), "DebugHUD"), ui.hudPanel);
        B.Add<DragComponent>(debug);
        foreach (var w in new[] { typeof(PingWidget), typeof(AverageTickWidget), typeof(MemoryWidget), typeof(ScreenInfoWidget), typeof(HostWidget) })
            B.Under(B.Prefab(w), debug);
        return go;
    }

    // The level scene: the floor and its animated decorations, the reflection box, and the
    // reflection camera that mirrors the game camera.
    static void Arena()
    {
        var arena = B.Empty("Arena");
        B.Empty("ReflectionBox", arena).transform.localScale = new Vector3(200, 40, 200);
        foreach (var t in new[] { typeof(TextureOffseter), typeof(AnimateTiledTexture), typeof(ColorChanger) })
            B.Add(B.Add<MeshRenderer>(B.Empty(t.Name, arena)).gameObject, t);
        arena.GetComponentInChildren<TextureOffseter>().rate = new Vector2(0, 0.01f);  // the scene's values
        arena.GetComponentInChildren<ColorChanger>().targetColor = Color.cyan;
        var mirror = B.Add<ReflectionCamera>(B.Empty("ReflectionCamera", arena));
        B.Add<Camera>(mirror.gameObject);
        mirror.sourceCamera = Camera.main.gameObject;
        B.Live(arena);
    }
}
