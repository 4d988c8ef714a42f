/*
 * Exercises gameplay components in a stepped scene. MousePaint painting, erasing, masking and its
 * cursor are read back from the paint texture and through probe collisions. Faux gravity bodies,
 * attractors and switches are run on a spherical planet. Sprite facing, shadows, depth order,
 * particle bursts, UnstuckPlayer, SnowStorm gusts and cInputDemoBoss firing are checked too.
 * Helpers build each object inactive, attach and configure components, then activate it, so
 * settings are in place before the components start. Engine, Entity, Player, Hold and Tap come
 * from SceneTest, and UnityHost advances frames or seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PlayTests : SceneTest
{
    /// <summary>
    /// Counts live GameObjects with an exact name, for example the "(Clone)" instances spawned from
    /// prefabs.
    /// </summary>
    private static int Count(string name)
    {
        return Object.FindObjectsOfType<GameObject>().Count(go => go.name == name);
    }

    /// <summary>
    /// Wraps the SceneTest Player overload: a top-down player has gravity off, and the player stays
    /// inactive until extras has added children and components.
    /// </summary>
    private static GameObject Player(float x, float y, bool topDown, Action<GameObject> extras = null)
    {
        GameObject p = Player(x, y, pc => { pc.isTopDown = topDown; pc.useGravity = !topDown; }, false).gameObject;
        if (extras != null)
            extras(p);
        p.SetActive(true);
        return p;
    }

    /// <summary>
    /// A 256 by 256 screen viewed by an orthographic camera of size 128 centred at (128, 128) shows
    /// world 0 to 256 on both axes. A screen pixel therefore equals a world unit, and the 64 by 64
    /// texture under a 64 by 64 hitbox gives one texel per unit. The "player" entity sits at x 26
    /// to 30, y 6 to 14 inside the surface so that mask tests have something to keep clear.
    /// </summary>
    private static MousePaint Paint(Action<MousePaint> setup)
    {
        UnityHost.SetScreenSize(256, 256);
        GameObject c = Inactive("PixelCam");
        c.transform.position = new Vector3(128, 128, -10);
        Camera pixelCam = Add<Camera>(c, k => k.orthographicSize = 128);
        c.SetActive(true);
        Engine();
        Entity("Player", "player", 26, 6, 4, 8);
        GameObject go = Inactive("Paint");
        MousePaint paint = Add<MousePaint>(go, m =>
        {
            m.TextureWidth = m.TextureHeight = 64;
            m.DrawRadius = 2;
            m.UseRT = false;
            m.CameraPixelart = pixelCam;
        });
        go.GetComponent<DPEntity>()._type = "paint";
        go.GetComponent<DPEntity>().SetHitbox(64, 64);
        setup(paint);
        go.SetActive(true);
        UnityHost.Step();
        return paint;
    }

    /// <summary>
    /// A stroke is three frames: press at fromX, drag to toX while held, release.
    /// </summary>
    private static void Stroke(float fromX, float toX, float y)
    {
        Input.SetMousePosition(new Vector3(fromX, y, 0));
        Input.SetMouseButton(0, true);
        UnityHost.Step();
        Input.SetMousePosition(new Vector3(toX, y, 0));
        UnityHost.Step();
        Input.SetMouseButton(0, false);
        UnityHost.Step();
    }

    /// <summary>
    /// Any non-zero alpha counts as paint.
    /// </summary>
    private static bool Painted(MousePaint paint, int x, int y)
    {
        return paint.GetPaintTexture().GetPixel(x, y).a > 0f;
    }

    /// <summary>
    /// Uses a temporary 1 by 1 "probe" entity to test whether an entity of the type covers the
    /// point. It is destroyed immediately so it cannot collide in later frames.
    /// </summary>
    private static bool Hits(string type, float x, float y)
    {
        DPEntity probe = Entity("Probe", "probe", 0, 0, 1, 1);
        bool hit = probe.Collide(type, x, y) != null;
        Object.DestroyImmediate(probe.gameObject);
        return hit;
    }

    [Fact]
    public void Strokes_paint_texture_and_masks_keep_the_player_clear_and_erase_in_order()
    {
        MousePaint paint = Paint(m => m.StartRemove = true);
        int starts = 0, ends = 0, removeEnds = 0;
        paint.OnMouseStartPaint += () => starts++;
        paint.OnMouseEndPaint += () => ends++;
        paint.OnPaintRemoveEnd += () => removeEnds++;
        // The copy sits 100 units to the right and must reuse the painter's texture, mesh and
        // mask, so a hit at 120 matches paint at 20.
        GameObject copy = Inactive("Copy");
        copy.transform.position = new Vector3(100, 0, 0);
        Add<MousePaintCopy>(copy, m => m.mousePaint = paint);
        copy.GetComponent<DPEntity>()._type = "copy";
        copy.GetComponent<DPEntity>().SetHitbox(64, 64);
        copy.SetActive(true);

        Stroke(10, 40, 10);
        Assert.True(Painted(paint, 20, 10));
        Assert.True(Painted(paint, 34, 10));
        // x 27 lies inside the player entity, so the stroke leaves it unpainted while points on
        // either side are painted.
        Assert.False(Painted(paint, 27, 10));
        Assert.False(Painted(paint, 20, 20));
        Assert.True(Hits("paint", 20, 10));
        Assert.False(Hits("paint", 20, 20));
        Assert.True(Hits("copy", 120, 10));
        Assert.Same(paint.GetPaintTexture(), copy.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        Assert.Same(paint.GetMesh(), copy.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new Vector4(1, 0, 0, -1), paint.GetMesh().tangents[0]);
        Assert.Same(paint.GetMask(), copy.GetComponent<DPEntity>().mask);
        Assert.Equal(2, starts);
        Assert.Equal(1, ends);

        // With StartRemove, erasing begins at the stroke's first point right after release: x 10
        // is already clear while x 38 remains until the 30 extra frames finish the erase and
        // remove the collision mask too.
        Assert.False(Painted(paint, 10, 10));
        Assert.True(Painted(paint, 38, 10));
        UnityHost.Step(30);
        Assert.False(Painted(paint, 38, 10));
        Assert.False(Hits("paint", 20, 10));
        Assert.False(Hits("copy", 120, 10));
        Assert.Equal(1, removeEnds);
    }

    /// <summary>
    /// "size" lowers MaxSizeToStartRemove to 3, so erasing starts while the button is still held.
    /// StartRemove alone, or StartRemoveWithTime after 0.2 s, erases only after release. With
    /// neither, the paint stays.
    /// </summary>
    [Theory]
    [InlineData("none", false, false)]
    [InlineData("StartRemove", false, true)]
    [InlineData("size", true, true)]
    [InlineData("time", false, true)]
    public void Paint_erases_by_start_remove_size_or_time(string mode, bool erasedWhileHeld, bool erasedAfterRelease)
    {
        MousePaint paint = Paint(m =>
        {
            m.StartRemove = mode == "StartRemove" || mode == "size";
            m.MaxSizeToStartRemove = mode == "size" ? 3 : 50;
            m.StartRemoveWithTime = mode == "time";
            m.StartRemoveTime = 0.2f;
        });

        Input.SetMousePosition(new Vector3(10, 10, 0));
        Input.SetMouseButton(0, true);
        UnityHost.Step();
        Input.SetMousePosition(new Vector3(22, 10, 0));
        UnityHost.Step(20);
        Assert.Equal(erasedWhileHeld, !Painted(paint, 10, 10));

        Input.SetMouseButton(0, false);
        UnityHost.Step(30);
        Assert.Equal(erasedAfterRelease, !Painted(paint, 22, 10));
        Assert.Equal(erasedAfterRelease, !Hits("paint", 22, 10));
    }

    [Fact]
    public void Paint_over_the_size_erases_a_point_each_RemoveTime_carrying_the_rest_of_the_frame()
    {
        // With a RemoveTime of 0.01 s, several points are erased per frame, the rest of the frame
        // time carrying over. After five frames the erase has passed x 29 from the start at x 5
        // but not yet reached x 41.
        MousePaint paint = Paint(m => { m.StartRemove = true; m.MaxSizeToStartRemove = 3; m.RemoveTime = 0.01f; });
        Input.SetMousePosition(new Vector3(5, 40, 0));
        Input.SetMouseButton(0, true);
        UnityHost.Step();
        Input.SetMousePosition(new Vector3(60, 40, 0));
        UnityHost.Step(5);
        Assert.False(Painted(paint, 29, 40));
        Assert.True(Painted(paint, 41, 40));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Erasing_a_point_repaints_the_queued_rest_only_when_redrawing(bool redraw)
    {
        // When a point is erased, queued later points are redrawn only with Redesenha on, so the
        // overlapping pixel at x 12 survives only then.
        MousePaint paint = Paint(m => { m.StartRemove = true; m.Redesenha = redraw; });
        Stroke(10, 22, 10);
        Assert.False(Painted(paint, 10, 10));
        Assert.Equal(redraw, Painted(paint, 12, 10));
    }

    [Fact]
    public void Paint_cursor_shows_inside_the_surface_with_enter_and_exit_events()
    {
        // The mouse starts outside the 64 by 64 surface, so the cursor begins clear; x 100 is
        // outside again, giving one enter and one exit.
        Input.SetMousePosition(new Vector3(200, 200, 0));
        SpriteRenderer mira = Add<SpriteRenderer>(new GameObject("Mira"));
        MousePaint paint = Paint(m => m.mira = mira);
        int enters = 0, exits = 0;
        paint.OnMouseEnter += () => enters++;
        paint.OnMouseExit += () => exits++;
        Assert.Equal(Color.clear, mira.color);

        Input.SetMousePosition(new Vector3(30, 20, 0));
        UnityHost.Step(2);
        Assert.Equal(Color.white, mira.color);
        Assert.Equal(new Vector3(30, 20, 0), mira.transform.position);
        Input.SetMousePosition(new Vector3(100, 20, 0));
        UnityHost.Step(2);
        Assert.Equal(Color.clear, mira.color);
        Assert.Equal(1, enters);
        Assert.Equal(1, exits);
    }

    [Fact]
    public void Paint_through_a_render_texture_scales_the_render_camera_point_to_the_pixel_art_camera()
    {
        // The render camera is far off and four times larger than the pixel-art camera, yet the
        // stroke must still land at texel (10, 40), so the point is rescaled between the two
        // cameras.
        GameObject rc = Inactive("RenderCam");
        rc.transform.position = new Vector3(1000, 1000, -10);
        Camera render = Add<Camera>(rc, k => k.orthographicSize = 512);
        rc.SetActive(true);
        MousePaint paint = Paint(m => { m.UseRT = true; m.RenderCamera = render; });
        Stroke(10, 10, 40);
        Assert.True(Painted(paint, 10, 40));
    }

    /// <summary>
    /// Of the 64 columns only 0 to 62 take paint. y -1 is off the surface, and the read is clamped
    /// to row 0 so GetPixel stays in range while checking that nothing was drawn there.
    /// </summary>
    [Theory]
    [InlineData(62, 10, true)]
    [InlineData(63, 10, false)]
    [InlineData(10, -1, false)]
    public void Paint_only_lands_inside_the_surface_short_of_its_last_row_and_column(int x, int y, bool inside)
    {
        MousePaint paint = Paint(m => { });
        Stroke(x, x, y);
        Assert.Equal(inside, Painted(paint, x, Mathf.Max(y, 0)));
    }

    [Fact]
    public void Paint_messages_turn_painting_off_and_on()
    {
        MousePaint paint = Paint(m => { });
        BaseBehavior.MySendMessage("DisableMousePaint", null, null);
        Stroke(10, 10, 10);
        Assert.False(Painted(paint, 10, 10));

        BaseBehavior.MySendMessage("EnableMousePaint", null, null);
        Stroke(10, 10, 10);
        Assert.True(Painted(paint, 10, 10));
    }

    /// <summary>
    /// A planet is a sphere collider tagged GravityObject with a FauxGravityAttractor.
    /// </summary>
    private static GameObject Planet(string name, Vector3 at, float radius)
    {
        GameObject go = Inactive(name);
        go.tag = "GravityObject";
        go.transform.position = at;
        Add<SphereCollider>(go, s => s.radius = radius);
        go.AddComponent<FauxGravityAttractor>();
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// The attractor is assigned before activation; null leaves the body without one, which the
    /// switch test relies on.
    /// </summary>
    private static T Body<T>(Vector3 at, FauxGravityAttractor attractor, float radius = 1f) where T : FauxGravityBody
    {
        GameObject go = Inactive(typeof(T).Name);
        go.transform.position = at;
        Add<SphereCollider>(go, s => s.radius = radius);
        T body = Add<T>(go, b => b.m_Attractor = attractor);
        go.SetActive(true);
        return body;
    }

    [Fact]
    public void Bodies_fall_to_the_surface_stand_upright_and_the_player_walks_and_jumps()
    {
        // A radius 1 body should rest at distance 11 from the centre, the planet's 10 plus its own
        // radius. The far body below at 25 units must be pulled in too.
        FauxGravityAttractor planet = Planet("Planet", Vector3.zero, 10).GetComponent<FauxGravityAttractor>();
        FauxGravityBody rock = Body<FauxGravityBody>(new Vector3(6, 10.4f, 0), planet);
        FauxGravityBody far = Body<FauxGravityBody>(new Vector3(0, -25, 0), planet);
        Assert.False(rock.rigidbody.useGravity);
        UnityHost.StepSeconds(4f);
        Vector3 p = rock.transform.position;
        Assert.InRange(p.magnitude, 10.9f, 11.1f);
        Assert.InRange(far.transform.position.magnitude, 10.9f, 11.1f);
        // Up must point along the radial direction; since the rock landed off the vertical axis,
        // its up cannot stay world up, which is why up.y is below 0.98.
        Assert.True(Vector3.Dot(rock.transform.up, p.normalized) > 0.995f);
        Assert.True(rock.transform.up.y < 0.98f);

        Object.DestroyImmediate(rock.gameObject);
        Object.DestroyImmediate(far.gameObject);
        // Placed just above the surface, so two frames are enough for Grounded to become 1.
        FauxPlayerGravityBody player = Body<FauxPlayerGravityBody>(new Vector3(0, 11.005f, 0), planet);
        UnityHost.Step(2);
        Assert.Equal(1, player.Grounded);
        Vector3 forward = player.transform.forward;
        // Holding Right turns the player rather than moving it, so forward changes by more than
        // the dot threshold.
        Hold(KeyCode.RightArrow);
        UnityHost.StepSeconds(0.5f);
        Hold(KeyCode.RightArrow, false);
        Assert.True(Vector3.Dot(forward, player.transform.forward) < 0.95f);

        Vector3 start = player.transform.position;
        forward = player.transform.forward;
        Hold(KeyCode.UpArrow);
        UnityHost.StepSeconds(0.5f);
        Hold(KeyCode.UpArrow, false);
        Assert.True(Vector3.Dot(player.transform.position - start, forward) > 0.5f);

        // The extra second lets the player settle before the jump; five frames later it must be
        // above 11.3 and off the ground, and land again within 3 s.
        UnityHost.StepSeconds(1f);
        Tap(KeyCode.Space);
        UnityHost.Step(5);
        Assert.True(player.transform.position.magnitude > 11.3f);
        Assert.Equal(0, player.Grounded);
        UnityHost.StepSeconds(3f);
        Assert.Equal(1, player.Grounded);
    }

    [Fact]
    public void Faux_player_does_not_jump_in_the_air()
    {
        FauxGravityAttractor planet = Planet("Planet", Vector3.zero, 10).GetComponent<FauxGravityAttractor>();
        // At height 15 the player is in the air, so Space must not add upward velocity.
        FauxPlayerGravityBody player = Body<FauxPlayerGravityBody>(new Vector3(0, 15, 0), planet);
        UnityHost.Step(2);
        float before = player.rigidbody.velocity.y;
        Tap(KeyCode.Space);
        Assert.True(player.rigidbody.velocity.y <= before);
    }

    [Theory]
    [InlineData(true, "Ground", "Out")]
    [InlineData(false, null, null)]
    public void Gravity_switch_sets_the_attractor_on_enter_and_exit(bool active, string onEnter, string onExit)
    {
        // The switch is a trigger sphere of radius 1 at the origin, and the player starts inside
        // it. Moving it to x 4 leaves the trigger. With the switch inactive, neither event sets an
        // attractor and it stays null.
        FauxGravityAttractor inA = Planet("Ground", new Vector3(0, -11, 0), 10).GetComponent<FauxGravityAttractor>();
        FauxGravityAttractor outA = Inactive("Out").AddComponent<FauxGravityAttractor>();
        GameObject sw = Inactive("Switch");
        Add<SphereCollider>(sw, s => { s.radius = 1; s.isTrigger = true; });
        Add<FauxGravitySwitch>(sw, s =>
        {
            s.OnEnterActive = s.OnExitActive = active;
            s.OnEnterSetAttractor = inA;
            s.OnExitSetAttractor = outA;
        });
        sw.SetActive(true);
        FauxPlayerGravityBody player = Body<FauxPlayerGravityBody>(Vector3.zero, null, 0.5f);

        UnityHost.Step();
        Assert.Equal(onEnter, player.m_Attractor == null ? null : player.m_Attractor.name);
        player.transform.position = new Vector3(4, 0, 0);
        UnityHost.Step();
        Assert.Equal(onExit, player.m_Attractor == null ? null : player.m_Attractor.name);
    }

    [Fact]
    public void Sprite_mirrors_by_facing_shadow_sits_on_ground_order_follows_bottom_and_shadows_enable()
    {
        Engine();
        Entity("Floor", "level", -100, 0, 400, 16);
        GameObject player = Player(0, 32, true, go =>
        {
            GameObject look = Inactive("Sprite", go.transform);
            Add<SpriteRenderer>(look);
            look.AddComponent<PlayerInvertSprite>();
            look.AddComponent<OrdenaPelaProfundidade>();
            look.SetActive(true);
            DPEntity shadow = Entity("Shadow", "shadow", 0, 32, 8, 2, false, go.transform);
            shadow.gameObject.AddComponent<ShadowPlayer>();
            Add<SpriteRenderer>(Inactive("ShadowSprite", shadow.transform)).gameObject.SetActive(true);
            shadow.gameObject.SetActive(true);
            go.AddComponent<AtivaSpriteShadow>();
        });
        Transform sprite = player.transform.Find("Sprite");
        Transform shadowT = player.transform.Find("Shadow");
        SpriteRenderer shadowSprite = shadowT.Find("ShadowSprite").GetComponent<SpriteRenderer>();

        // At y 32 the sorting order is -32, the negative of the entity's height. The shadow sits
        // on the floor 17 units below, and its scale and alpha both shrink to 1 - 17/64, about
        // 0.734.
        UnityHost.Step(2);
        Assert.Equal(new Vector3(1, 1, 1), sprite.localScale);
        Assert.Equal(-32, sprite.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.True(sprite.GetComponent<SpriteRenderer>().castShadows && shadowSprite.receiveShadows);
        Assert.True(shadowSprite.enabled);
        Assert.Equal(new Vector3(0, -17, 0), shadowT.localPosition);
        float size = 1f - 17f / 64f;
        Assert.Equal(size, shadowSprite.transform.localScale.x, 4);
        Assert.Equal(size, shadowSprite.color.a, 4);

        // Three frames of Left flip the sprite's x scale to -1 for facing left.
        Hold(KeyCode.LeftArrow);
        UnityHost.Step(3);
        Hold(KeyCode.LeftArrow, false);
        Assert.Equal(new Vector3(-1, 1, 1), sprite.localScale);
    }

    /// <summary>
    /// Both "level" and "OneWayPlatform" count as ground. The shadow is hidden at height 79 and
    /// shown at 78, so the distance limit lies between them.
    /// </summary>
    [Theory]
    [InlineData("level")]
    [InlineData("OneWayPlatform")]
    public void Shadow_shows_only_over_ground_within_max_distance(string ground)
    {
        Engine();
        Entity("Floor", ground, -100, 0, 400, 16);
        GameObject holder = Inactive("Holder");
        holder.transform.position = new Vector3(0, 79, 0);
        DPEntity shadow = Entity("Shadow", "shadow", 0, 79, 8, 2, false, holder.transform);
        shadow.gameObject.AddComponent<ShadowPlayer>();
        SpriteRenderer sprite = Add<SpriteRenderer>(shadow.gameObject);
        shadow.gameObject.SetActive(true);
        holder.SetActive(true);
        UnityHost.Step();
        Assert.False(sprite.enabled);

        holder.transform.position = new Vector3(0, 78, 0);
        UnityHost.Step();
        Assert.True(sprite.enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Depth_order_reads_the_entity_on_the_object_or_its_parent(bool onParent)
    {
        Engine();
        // With origin (0, 10) at y 120 the order is -(120 - 10) = -110, whether the renderer is on
        // the entity's object or on a child.
        DPEntity e = Entity("Thing", "thing", 0, 120, 16, 16, false);
        e.SetOrigin(0, 10);
        GameObject holder = onParent ? Inactive("Look", e.transform) : e.gameObject;
        SpriteRenderer sprite = Add<SpriteRenderer>(holder);
        holder.AddComponent<OrdenaPelaProfundidade>();
        holder.SetActive(true);
        e.gameObject.SetActive(true);
        UnityHost.Step();
        Assert.Equal(-110, sprite.sortingOrder);
    }

    private static readonly string[] ParticleNames =
    {
        "WalkParticles", "JumpParticles", "GroundParticles1", "GroundParticles2",
        "WalljumpParticles1", "WalljumpParticles2", "SlideParticles1", "SlideParticles2",
    };

    /// <summary>
    /// The particle systems live in a "particles" child under these exact names; each system is
    /// activated before WalkParticles is added so it can find them all.
    /// </summary>
    private static Dictionary<string, ParticleSystem> WalkingPlayer(float x, float y)
    {
        Dictionary<string, ParticleSystem> ps = new Dictionary<string, ParticleSystem>();
        Player(x, y, false, go =>
        {
            GameObject folder = Inactive("particles", go.transform);
            foreach (string n in ParticleNames)
                ps[n] = Inactive(n, folder.transform).AddComponent<ParticleSystem>();
            foreach (ParticleSystem p in ps.Values)
                p.gameObject.SetActive(true);
            folder.SetActive(true);
            go.AddComponent<WalkParticles>();
        });
        return ps;
    }

    [Fact]
    public void Dust_while_walking_and_bursts_on_jump_and_landing()
    {
        Engine();
        Entity("Floor", "level", 0, 0, 400, 16);
        Dictionary<string, ParticleSystem> ps = WalkingPlayer(100, 16);
        // On the ground and standing still, the walk system plays with emission off; the landing
        // count is recorded to measure the next landing.
        UnityHost.Step(3);
        Assert.True(ps["WalkParticles"].isPlaying);
        Assert.False(ps["WalkParticles"].enableEmission);
        int landed = ps["GroundParticles1"].emittedCount;

        Hold(KeyCode.RightArrow);
        UnityHost.Step(10);
        Assert.True(ps["WalkParticles"].enableEmission);
        Hold(KeyCode.RightArrow, false);
        UnityHost.Step(10);
        Assert.False(ps["WalkParticles"].enableEmission);

        // A jump emits a burst of 10 at once, emission stays off in the air, and the landing after
        // it adds 10 to both ground systems.
        Tap(KeyCode.Z);
        Assert.Equal(10, ps["JumpParticles"].emittedCount);
        UnityHost.Step(5);
        Assert.False(ps["WalkParticles"].enableEmission);
        UnityHost.StepSeconds(2f);
        Assert.Equal(landed + 10, ps["GroundParticles1"].emittedCount);
        Assert.Equal(landed + 10, ps["GroundParticles2"].emittedCount);
    }

    /// <summary>
    /// The walls span x 40 to 56 and 156 to 172. Starting at 60 next to the left wall or 124 near
    /// the right, holding toward it must emit from that side's slide system only, and the wall jump
    /// bursts 10 from the same side.
    /// </summary>
    [Theory]
    [InlineData(KeyCode.LeftArrow, 60f, "1")]
    [InlineData(KeyCode.RightArrow, 124f, "2")]
    public void Wall_slide_and_wall_jump_use_the_system_of_their_side(KeyCode toward, float x, string side)
    {
        Engine();
        Entity("Floor", "level", 0, 0, 400, 16);
        Entity("WallL", "level", 40, 16, 16, 400);
        Entity("WallR", "level", 156, 16, 16, 400);
        Dictionary<string, ParticleSystem> ps = WalkingPlayer(x, 200);
        Hold(toward);
        UnityHost.Step(20);
        Assert.True(ps["SlideParticles" + side].emittedCount > 0);
        Assert.Equal(0, ps["SlideParticles" + (side == "1" ? "2" : "1")].emittedCount);

        Tap(KeyCode.Z);
        Assert.Equal(10, ps["WalljumpParticles" + side].emittedCount);
    }

    [Fact]
    public void Top_down_dust_drops_behind_the_player_every_0_3_s_only_when_moving_sideways()
    {
        Engine();
        GameObject dust = UnityHost.CreatePrefab("Dust");
        // Moving only up must spawn no dust. One second moving sideways at one drop per 0.3 s
        // gives 3 or 4, and the last drop lies behind, at smaller x than the player moving right.
        GameObject player = Player(100, 100, true, go => Add<WalkParticlesTopDown>(go, w => w.WalkParticlePrefab = dust));

        Hold(KeyCode.UpArrow);
        UnityHost.StepSeconds(1f);
        Hold(KeyCode.UpArrow, false);
        Assert.Equal(0, Count("Dust(Clone)"));

        Hold(KeyCode.RightArrow);
        UnityHost.StepSeconds(1f);
        Assert.InRange(Count("Dust(Clone)"), 3, 4);
        GameObject last = GameObject.Find("Dust(Clone)");
        Assert.True(last.transform.position.x < player.transform.position.x);
    }

    /// <summary>
    /// The level block spans x 0 to 100 and y 0 to 20, and the 10 by 10 player is placed
    /// overlapping it.
    /// </summary>
    private static DPEntity Stuck(float x, float y)
    {
        Engine();
        Entity("Block", "level", 0, 0, 100, 20);
        DPEntity p = Entity("Player", "player", x, y, 10, 10, false);
        p.gameObject.AddComponent<UnstuckPlayer>();
        p.gameObject.SetActive(true);
        return p;
    }

    [Fact]
    public void Player_inside_level_is_pushed_out_unless_frozen_or_rewinding()
    {
        // At (5, 15) the player overlaps the block top by 5, the shortest way out. Frozen or
        // holding Backspace it stays put; once both end it moves up to y 20.
        DPEntity p = Stuck(5, 15);
        BaseBehavior.MySendMessage("FreezePlayer", null, null);
        UnityHost.Step(2);
        Assert.Equal(new Vector3(5, 15, 0), p.transform.position);

        BaseBehavior.MySendMessage("UnfreezePlayer", null, null);
        Hold(KeyCode.Backspace);
        UnityHost.Step(2);
        Assert.Equal(new Vector3(5, 15, 0), p.transform.position);

        Hold(KeyCode.Backspace, false);
        UnityHost.Step();
        Assert.Equal(new Vector3(5, 20, 0), p.transform.position);
    }

    /// <summary>
    /// At (92, 5) right is 8 away, versus 15 up, so it moves to x 100; at (-5, 5) left is 5 away,
    /// so x -10. At (-4, 14) left and up are both 6 away, and with no strictly shortest way the
    /// player does not move.
    /// </summary>
    [Theory]
    [InlineData(92, 5, 100, 5)]
    [InlineData(-5, 5, -10, 5)]
    [InlineData(-4, 14, -4, 14)]
    public void Unstuck_takes_the_strictly_shortest_way_out(float x, float y, float endX, float endY)
    {
        DPEntity p = Stuck(x, y);
        UnityHost.Step();
        Assert.Equal(new Vector3(endX, endY, 0), p.transform.position);
    }

    [Fact]
    public void Snow_storm_gusts_one_to_two_in_two_directions_then_calms_on_a_cycle()
    {
        GameObject go = Inactive("Storm");
        Inactive("WindZone", go.transform).SetActive(true);
        SnowStorm storm = go.AddComponent<SnowStorm>();
        go.SetActive(true);
        Transform wz = go.transform.Find("WindZone");

        // Records the time of every WindMain change over 12000 frames and, for each gust, its
        // strength and the sign of the wind zone's forward x.
        List<float> changes = new List<float> { 0f };
        HashSet<int> directions = new HashSet<int>();
        float last = 0f;
        for (int i = 0; i < 60 * 200; i++)
        {
            UnityHost.Step();
            if (storm.WindMain != last)
            {
                changes.Add(Time.time);
                last = storm.WindMain;
                if (last != 0f)
                {
                    Assert.InRange(last, 1f, 2f);
                    Assert.Equal(1f, Mathf.Abs(wz.forward.x), 3);
                    directions.Add(Mathf.RoundToInt(wz.forward.x));
                }
            }
        }

        // The first gust must start within 6 to 10.1 s, every change after that must follow within
        // 5 to 9.1 s, and both directions must appear.
        Assert.InRange(changes[1], 6f, 10.1f);
        for (int i = 2; i < changes.Count; i++)
            Assert.InRange(changes[i] - changes[i - 1], 5f, 9.1f);
        Assert.True(changes.Count > 20);
        Assert.Equal(2, directions.Count);
    }

    /// <summary>
    /// Builds a main camera at z -10 and the boss. An optional one-triangle mesh renderer lets the
    /// boss be seen by that camera.
    /// </summary>
    private static GameObject Boss(Transform player, bool withRenderer, GameObject bullet)
    {
        GameObject cam = Inactive("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        cam.AddComponent<Camera>();
        cam.SetActive(true);
        GameObject boss = Inactive("Boss");
        if (withRenderer)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(-1, 1, 0) };
            mesh.triangles = new[] { 0, 1, 2 };
            Add<MeshFilter>(boss, f => f.sharedMesh = mesh);
            boss.AddComponent<MeshRenderer>();
        }
        Add<cInputDemoBoss>(boss, b => { b.bulletPrefab = bullet; b.playerTransform = player; });
        boss.SetActive(true);
        return boss;
    }

    [Fact]
    public void Boss_advances_and_fires_three_bullets_every_1_5_s_that_remove_themselves()
    {
        GameObject bullet = UnityHost.CreatePrefab("Bullet");
        bullet.AddComponent<cInputDemoDestroy>();
        Transform player = new GameObject("Player").transform;
        player.position = new Vector3(0, 3, 0);
        GameObject boss = Boss(player, true, bullet);

        // No bullet exists before 1.5 s. At 1.6 s there are three, tagged Enemy: the first aimed
        // at the player and the others spread to either side.
        UnityHost.StepSeconds(1.4f);
        Assert.Equal(0, Count("Bullet(Clone)"));
        Assert.Equal(7f, boss.transform.position.z, 1);
        UnityHost.StepSeconds(0.2f);
        GameObject[] shots = GameObject.FindGameObjectsWithTag("Enemy");
        Assert.Equal(3, shots.Length);
        Vector3 from = shots[0].transform.position;
        Assert.True(Vector3.Dot(shots[0].transform.forward, (player.position - from).normalized) > 0.999f);
        Assert.Equal(new[] { -1, 0, 1 }, shots.Select(s => Math.Sign(s.transform.forward.x)).OrderBy(v => v));

        // After another 1.5 s the first volley has removed itself through cInputDemoDestroy while
        // a new volley of three exists.
        UnityHost.StepSeconds(1.5f);
        Assert.True(shots.All(s => s == null));
        Assert.Equal(3, Count("Bullet(Clone)"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Boss_holds_fire_while_unseen_and_leaves_without_a_renderer(bool withRenderer)
    {
        GameObject bullet = UnityHost.CreatePrefab("Bullet");
        Transform player = new GameObject("Player").transform;
        GameObject boss = Boss(player, withRenderer, bullet);
        // Moved to x 100, the boss is off camera and must not fire; without a renderer it must
        // destroy itself.
        if (withRenderer)
            boss.transform.position = new Vector3(100, 0, 0);
        UnityHost.StepSeconds(2f);
        Assert.Equal(0, Count("Bullet(Clone)"));
        Assert.Equal(withRenderer, boss != null);
    }
}
