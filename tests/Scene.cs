using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of every test: a fresh stand-in engine, and small builders that make objects the way a scene
// does (components added while the object is inactive, fields set, then the object activated).
public abstract class SceneTest
{
    protected SceneTest()
    {
        UnityHost.Reset();
        cInput.SetAimStick(0, 0);
        BaseBehavior.ClearListeners();
        DPEngine.pathFind = null;
        UnityHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
    }

    // An inactive object, so fields can be set before Awake; call SetActive(true) when done.
    protected static GameObject Inactive(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.parent = parent;
        return go;
    }

    protected static DPEngine Engine()
    {
        DPEngine engine = Inactive("Engine").AddComponent<DPEngine>();
        engine.gameObject.SetActive(true);
        return engine;
    }

    // The platformer player: a "player" entity with PlatformController and its "groundDetector" child.
    protected static PlatformController Player(float x, float y, Action<PlatformController> setup = null, bool activate = true)
    {
        DPEntity player = Entity("Player", "player", x, y, 16, 32, false);
        PlatformController pc = Add<PlatformController>(player.gameObject, setup);
        Entity("groundDetector", null, x, y, 16, 1, true, player.transform);
        if (activate)
            player.gameObject.SetActive(true);
        return pc;
    }

    protected static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
    {
        T c = go.AddComponent<T>();
        if (setup != null)
            setup(c);
        return c;
    }

    protected static DPEntity Entity(string name, string type, float x, float y, int width, int height, bool activate = true, Transform parent = null)
    {
        GameObject go = Inactive(name, parent);
        go.transform.position = new Vector3(x, y, 0);
        DPEntity e = Add<DPEntity>(go, d => { d._type = type; d.SetHitbox(width, height); });
        if (activate)
            go.SetActive(true);
        return e;
    }

    // A Main Camera, then an engine with a SpriteBatch reading Resources/atlas.json (frames white.png and player.png)
    // unless setup changes it.
    protected static SpriteBatch EngineWithBatch(out Camera camera, Action<SpriteBatch> setup = null)
    {
        GameObject cam = Inactive("Main Camera");
        cam.tag = "MainCamera";
        camera = Add<Camera>(cam);
        cam.SetActive(true);
        GameObject engine = Inactive("Engine");
        engine.AddComponent<DPEngine>();
        SpriteBatch batch = Add<SpriteBatch>(engine, b =>
        {
            b.SpriteAtlasDescriptor = new List<TextAsset> { Resources.Load<TextAsset>("atlas") };
            if (setup != null)
                setup(b);
        });
        engine.SetActive(true);
        return batch;
    }

    protected static void Hold(KeyCode key, bool held = true) { Input.SetKey(key, held); }

    // Presses twice at 120 frames a second and holds; the frame after the second press has no physics step.
    protected static void DoubleTapAt120(KeyCode key)
    {
        foreach (bool down in new[] { false, true, false, true, true })
        {
            Hold(key, down);
            UnityHost.Step(1, 1f / 120f);
        }
    }

    protected static void Tap(KeyCode key)
    {
        Input.SetKey(key, true);
        UnityHost.Step();
        Input.SetKey(key, false);
    }
}
