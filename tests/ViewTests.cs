/*
 * Drives view components through a simulated Unity host (UnityHost.Step advances frames) and
 * checks the results: static images and backdrops, parallax, screen textures and fades, easings,
 * render targets, camera followers, look-ahead, shake, zoom and the BaseBehavior message bus. Most
 * helpers build a GameObject while it is inactive, configure its components and only then activate
 * it, so the configured values are already in place when the component first runs. Temporary
 * folders serve as both the PNG source for resource loads and the output for screenshots. Each of
 * them is tracked and deleted when the test class is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ViewTests : SceneTest, IDisposable
{
    /// <summary>
    /// Every folder made by TempFolder, so Dispose can remove each one after the test.
    /// </summary>
    readonly List<string> folders = new List<string>();

    public void Dispose()
    {
        // Recursive delete, because screenshot and resource folders hold PNG files by then.
        foreach (string f in folders)
            Directory.Delete(f, true);
    }

    string TempFolder()
    {
        // A fresh GUID per call keeps concurrent or repeated tests from sharing a folder.
        string f = Path.Combine(Path.GetTempPath(), "view-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(f);
        folders.Add(f);
        return f;
    }

    static Texture2D Filled(int w, int h, Color32 c, string name = null)
    {
        Texture2D t = new Texture2D(w, h);
        // ConvertAll over a new w*h array just yields w*h copies of c; the array's own default
        // values are ignored.
        t.SetPixels32(Array.ConvertAll(new Color32[w * h], _ => c));
        t.name = name;
        return t;
    }

    /// <summary>
    /// Returns whatever the action wrote to Console.Out. The finally block puts the old writer back
    /// even if the action throws, so later tests still print to the real console.
    /// </summary>
    static string Captured(Action a)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try
        {
            a();
        }
        finally
        {
            Console.SetOut(old);
        }
        return w.ToString();
    }

    static Camera Cam(string name, float x, float y, float z = -10)
    {
        GameObject go = Inactive(name);
        // Only the camera called "Main Camera" gets Unity's MainCamera tag, which is the tag
        // Camera.main looks up.
        if (name == "Main Camera")
            go.tag = "MainCamera";
        // The default z of -10 puts the camera in front of the z=0 sprites. The follower tests
        // expect that z to stay unchanged.
        go.transform.position = new Vector3(x, y, z);
        // The camera is returned still inactive; callers activate it once its other components are
        // added.
        return Add<Camera>(go);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // A 0.001 distance tolerance is used for positions reached by smoothing or rotation, where
        // exact float equality would be brittle.
        Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
    }

    static Material Mat(Component c)
    {
        return c.GetComponent<MeshRenderer>().sharedMaterial;
    }

    /// <summary>
    /// Each resource texture is written as "&lt;name&gt;.png" into a new folder, which becomes
    /// UnityHost.ResourcesFolder so that loads by name find it. The main camera and the engine
    /// exist before the "Rock" object is activated. The image is configured with the given draw
    /// texture, normal-map flag and layer 3.
    /// </summary>
    DPStaticImage StaticImage(Texture2D draw, bool normalMaps, params Texture2D[] resources)
    {
        string folder = TempFolder();
        foreach (Texture2D t in resources)
            File.WriteAllBytes(Path.Combine(folder, t.name + ".png"), t.EncodeToPNG());
        UnityHost.ResourcesFolder = folder;
        Cam("Main Camera", 0, 0).gameObject.SetActive(true);
        Engine();
        GameObject go = Inactive("Rock");
        DPStaticImage img = Add<DPStaticImage>(go, s => { s.drawTexture = draw; s.useNormalMaps = normalMaps; s.layer = 3; });
        go.SetActive(true);
        return img;
    }

    [Fact]
    public void Static_image_sizes_its_quad_switches_material_and_takes_its_mask()
    {
        // A 4x2 fully transparent mask with a single white pixel at (3,1); only that pixel should
        // make the entity solid.
        Texture2D mask = Filled(4, 2, new Color32(0, 0, 0, 0));
        mask.SetPixel(3, 1, Color.white);
        DPStaticImage img = StaticImage(Filled(4, 2, Color.white, "rock_level2"), false,
            Filled(2, 2, new Color32(128, 128, 255, 255), "rock_normal"), Filled(2, 2, new Color32(204, 0, 0, 255), "rock_spec"));
        img.maskTexture = mask;
        UnityHost.Step();

        Mesh mesh = img.GetComponent<MeshFilter>().sharedMesh;
        // Vertex 3 is the far corner, so the quad takes the 4x2 size of the draw texture.
        Assert.Equal(new Vector3(4, 2, 0.003f), mesh.vertices[3]);
        Assert.Equal(new Vector4(1, 0, 0, -1), mesh.tangents[0]);
        Assert.Equal(4, img.TextureWidth);
        Assert.Equal("DP/Cutout/Diffuse", Mat(img).shader.name);

        img.useNormalMaps = true;
        UnityHost.Step();
        Material bumped = Mat(img);
        Assert.Equal("DP/Cutout/Bumped Specular", bumped.shader.name);
        // The bump texture's alpha is 204, the red channel of rock_spec, while its RGB keeps the
        // normal map's 128,128,255.
        Assert.Equal(new Color32(128, 128, 255, 204), ((Texture2D)bumped.GetTexture("_BumpMap")).GetPixels32()[0]);
        // Switching normal maps off must bring back the diffuse cutout shader, not just leave the
        // bumped one in place.
        img.useNormalMaps = false;
        UnityHost.Step();
        Assert.Equal("DP/Cutout/Diffuse", Mat(img).shader.name);

        DPEntity e = img.GetComponent<DPEntity>();
        Assert.IsType<PixelMask>(e.mask);
        // The probe at 3,1 sits on the mask's one opaque pixel and collides. The probe at 0,0 sits
        // on a transparent pixel and does not.
        Assert.NotNull(Entity("Probe", "x", 0, 0, 1, 1).CollideWith(e, 3, 1));
        Assert.Null(Entity("Probe2", "x", 0, 0, 1, 1).CollideWith(e, 0, 0));
    }

    [Theory]
    [InlineData(2, 204)]
    [InlineData(1, 255)]
    [InlineData(0, 0)]
    public void Spec_red_goes_into_normal_alpha_only_when_sizes_match(int specSize, byte alpha)
    {
        List<Texture2D> res = new List<Texture2D> { Filled(2, 2, new Color32(128, 128, 255, 255), "rock_normal") };
        if (specSize > 0)
            res.Add(Filled(specSize, specSize, new Color32(204, 0, 0, 255), "rock_spec"));
        DPStaticImage img = StaticImage(Filled(4, 2, Color.white, "rock"), true, res.ToArray());
        Texture2D bump = (Texture2D)Mat(img).GetTexture("_BumpMap");
        // Pixel 3 is the last pixel of the 2x2 bump map.
        Assert.Equal(alpha, bump.GetPixels32()[3].a);
    }

    [Fact]
    public void Missing_normal_map_gets_a_flat_one_pixel_map()
    {
        DPStaticImage img = StaticImage(Filled(4, 2, Color.white, "rock"), true);
        Texture2D bump = (Texture2D)Mat(img).GetTexture("_BumpMap");
        // With no normal-map resource, a 1-pixel point-filtered map is used, and the bumped shader
        // is still chosen.
        Assert.Equal(1, bump.width);
        Assert.Equal(FilterMode.Point, bump.filterMode);
        Assert.Equal("DP/Cutout/Bumped Specular", Mat(img).shader.name);
    }

    [Fact]
    public void Backdrop_material_gets_camera_scroll_and_clamp_each_render()
    {
        Camera cam = Cam("Main Camera", 700, 400);
        cam.gameObject.SetActive(true);
        GameObject go = Inactive("Backdrop");
        // The fractional start position is expected to be truncated to (10,5) during the first
        // step.
        go.transform.position = new Vector3(10.7f, 5.2f, 0);
        DPBackdrop b = Add<DPBackdrop>(go, d => { d.Image = new Texture2D(64, 32); d.scrollX = 0.5f; d.scrollY = 0.25f; d.depth = 3; d.clampX = true; d.clampY = false; d.RectWidth = 3; });
        go.SetActive(true);
        UnityHost.Step();

        Material m = Mat(b);
        Assert.Equal(new Vector3(10, 5, 0), go.transform.position);
        // 997 matches 1000 minus the depth of 3.
        Assert.Equal(997, m.renderQueue);
        // The expected values match the camera offset from 640,360 divided by the 64x32 image
        // size: (700-640)/64 = 60/64 and (400-360)/32 = 40/32. After the move, (768-640)/64 = 2
        // and (360-360)/32 = 0.
        Assert.Equal(60f / 64, m.GetFloat("_CamPosX"));
        Assert.Equal(40f / 32, m.GetFloat("_CamPosY"));
        Assert.Equal(0.5f, m.GetFloat("_ScrollFactorX"));
        Assert.Equal(0.25f, m.GetFloat("_ScrollFactorY"));
        // The clamp flags reach the shader as floats, with true as 1 and false as 0.
        Assert.Equal(1f, m.GetFloat("_ClampX"));
        Assert.Equal(0f, m.GetFloat("_ClampY"));
        // The far-corner UV is (RectWidth, 1), so the image repeats three times across.
        Assert.Equal(new Vector2(3, 1), b.GetComponent<MeshFilter>().sharedMesh.uv[3]);

        // The second step proves the camera values are pushed again on every render, not only once
        // at start.
        cam.transform.position = new Vector3(768, 360, -10);
        UnityHost.Step();
        Assert.Equal(2f, m.GetFloat("_CamPosX"));
        Assert.Equal(0f, m.GetFloat("_CamPosY"));
    }

    [Theory]
    [InlineData(300, 90, 55, 7)]
    [InlineData(-30, 140, 20, -18)]
    [InlineData(0, 400, 5, -43)]
    public void Parallax_wraps_x_within_a_tile_and_clamps_y(float px, float py, float x, float y)
    {
        // The parent plays the camera; the layer reads its own local position against the parent's
        // position.
        GameObject parent = new GameObject("Camera");
        parent.transform.position = new Vector3(px, py, 0);
        GameObject go = Inactive("Layer", parent.transform);
        go.transform.localPosition = new Vector3(5, 7, 0);
        Add<BGParallax>(go, p => { p.scrollSpeedX = 0.5f; p.scrollSpeedY = 0.5f; p.tileSizeX = 100; p.tileSizeY = 100; });
        go.SetActive(true);
        UnityHost.Step();
        Assert.Equal(new Vector3(x, y, 0), go.transform.localPosition);
    }

    /// <summary>
    /// Counts calls to UpdateTexture, so the redraw schedule can be checked without drawing
    /// anything.
    /// </summary>
    class CountingScreen : DPScreenTexture
    {
        public int Draws;
        public override void UpdateTexture(Texture2D tex)
        {
            Draws++;
        }
    }

    [Fact]
    public void Screen_texture_redraws_every_updateSpeed_and_fades_follow_easing()
    {
        GameObject f = Inactive("Fade");
        // The fade goes from opaque black (checked right after activation) to the transparent
        // white EndColor over one second.
        FadeScreen fade = Add<FadeScreen>(f, c => { c.Duration = 1; c.EndColor = new Color32(255, 255, 255, 0); });
        f.SetActive(true);
        GameObject g = Inactive("FadeImg");
        FadeScreenImg img = Add<FadeScreenImg>(g, c => { c.Duration = 1; c.easingType = EasingType.QuadIn; });
        g.SetActive(true);
        GameObject go = Inactive("Screen");
        CountingScreen s = Add<CountingScreen>(go, c => c.updateSpeed = 0.4f);
        go.SetActive(true);
        // Activation alone draws once, before any frame is stepped.
        Assert.Equal(1, s.Draws);
        Texture2D tex = (Texture2D)Mat(fade).mainTexture;
        Assert.Equal(new Color32(0, 0, 0, 255), tex.GetPixels32()[0]);

        // After 31 frames, about half the duration has passed. The red and alpha channels are
        // halfway, near 127-128, and QuadIn gives 0.5 squared = 0.25 for _Perc.
        UnityHost.Step(31);
        Assert.InRange(tex.GetPixels32()[0].r, 126, 128);
        Assert.InRange(tex.GetPixels32()[0].a, 127, 129);
        Assert.Equal(0.25f, Mat(img).GetFloat("_Perc"), 2);
        UnityHost.Step(29);
        // After 60 frames (one second) at an updateSpeed of 0.4, there are draws at start, at 0.4
        // and at 0.8.
        Assert.Equal(3, s.Draws);
        UnityHost.Step(3);
        // Three more frames pass the one-second duration, and both fades must end exactly at their
        // final values.
        Assert.Equal(1f, Mat(img).GetFloat("_Perc"));
        Assert.Equal(new Color32(255, 255, 255, 0), tex.GetPixels32()[0]);
        // This single step, given 1f, adds exactly one more draw.
        UnityHost.Step(1, 1f);
        Assert.Equal(4, s.Draws);
    }

    [Theory]
    [InlineData(typeof(FadeScreen))]
    [InlineData(typeof(FadeScreenImg))]
    [InlineData(typeof(FadeScreenImgInOut))]
    public void Fade_calls_onFadeEnd_once_and_is_destroyed_EndStayTime_later(Type type)
    {
        GameObject go = Inactive("Fade");
        Component fade = go.AddComponent(type);
        List<float> ends = new List<float>();
        // The fade fields are set through reflection, because the three fade types share field
        // names but are handled here as a plain Component.
        type.GetField("Duration").SetValue(fade, 0.5f);
        type.GetField("EndStayTime").SetValue(fade, 0.25f);
        type.GetField("onFadeEnd").SetValue(fade, (Action)(() => ends.Add(Time.time)));
        go.SetActive(true);
        // The loop ends when the object is destroyed (Unity's bool conversion turns false) or, as
        // a guard, at three seconds of game time.
        while (go && Time.time < 3)
            UnityHost.Step();
        Assert.Single(ends);
        // The end callback fires once, within a few 1/60 frames after the 0.5 s duration.
        // Destruction follows about 0.25 s (EndStayTime) later.
        Assert.InRange(ends[0], 0.5f, 0.5f + 2.5f / 60);
        Assert.InRange(Time.time - ends[0], 0.25f - 0.5f / 60, 0.25f + 1.5f / 60);
    }

    [Theory]
    [InlineData(EasingType.Linear)]
    [InlineData(EasingType.QuadIn)]
    [InlineData(EasingType.QuadOut)]
    [InlineData(EasingType.BounceInOut)]
    public void Easings_start_at_0_and_end_at_1(EasingType type)
    {
        Tools.EaseFunction ease = Tools.getEase(type);
        // Every easing must map 0 to 0 and 1 to 1, within five decimals.
        Assert.Equal(0f, ease(0f), 5);
        Assert.Equal(1f, ease(1f), 5);
    }

    [Fact]
    public void Render_targets_follow_the_screen_and_BlitRT_saves_screenshots()
    {
        Camera main = Cam("Main Camera", 0, 0);
        Add<CriaRenderTarget>(main.gameObject);
        main.gameObject.SetActive(true);
        // The main camera's render target starts at 1280x720.
        Assert.Equal(new Vector2(1280, 720), new Vector2(main.targetTexture.width, main.targetTexture.height));
        RenderTexture first = main.targetTexture;
        UnityHost.SetScreenSize(64, 36);
        UnityHost.Step();
        RenderTexture resized = main.targetTexture;
        Assert.Equal(new Vector2(64, 36), new Vector2(resized.width, resized.height));
        // Unity's overloaded == reports a destroyed object as null, so this proves the old texture
        // was destroyed on resize, not just replaced.
        Assert.True(first == null);
        UnityHost.Step();
        // With no further size change, the same texture is kept, not rebuilt each frame.
        Assert.Same(resized, main.targetTexture);

        Camera low = Cam("Low", 0, 0);
        Add<CriarRenderTargetFixedSize>(low.gameObject);
        low.gameObject.SetActive(true);
        UnityHost.Step();
        // The fixed-size target is 320x180 with point filtering, whatever the screen size.
        Assert.Equal(new Vector2(320, 180), new Vector2(low.targetTexture.width, low.targetTexture.height));
        Assert.Equal(FilterMode.Point, low.targetTexture.filterMode);

        Camera blit = Cam("Blit", 0, 0);
        blit.depth = 1;
        // A child quad named "Cam1Mesh" under the blit camera is expected to be given the
        // low-resolution camera's texture.
        GameObject quad = Inactive("Cam1Mesh", blit.transform);
        Add<MeshRenderer>(quad).sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        quad.SetActive(true);
        BlitEffect effect = Add<BlitEffect>(blit.gameObject, b => b.cam = low);
        Add<BlitRT>(blit.gameObject, b => b.cam = low);
        blit.gameObject.SetActive(true);
        // A fresh texture is assigned and filled green, so the following step must pick up this
        // new texture, not the one made at start.
        low.targetTexture = new RenderTexture(320, 180, 0);
        Color32[] px = UnityHost.RenderTexturePixels(low.targetTexture);
        for (int i = 0; i < px.Length; i++)
            px[i] = new Color32(0, 255, 0, 255);
        UnityHost.Step();
        Assert.Same(low.targetTexture, Mat(quad.transform).mainTexture);
        // The blend material is a private field, read through reflection to check it also samples
        // the low camera's texture.
        Material blend = (Material)typeof(BlitEffect).GetField("mat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(effect);
        Assert.Same(low.targetTexture, blend.mainTexture);

        effect.enabled = false;
        Color32[] screenPx = UnityHost.RenderTexturePixels(UnityHost.ScreenBuffer);
        for (int i = 0; i < screenPx.Length; i++)
            screenPx[i] = new Color32(0, 0, 255, 255);
        string dir = TempFolder();
        string cwd = Directory.GetCurrentDirectory();
        // The screenshots are written relative to the working directory, so it is pointed at a
        // temp folder. The finally block restores it even if a key tap throws.
        Directory.SetCurrentDirectory(dir);
        try
        {
            // F1 is expected to save the low camera's 320x180 green image as "test", and F2 the
            // 64x36 blue screen buffer as "test2".
            Tap(KeyCode.F1);
            Tap(KeyCode.F2);
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }
        // The same folder then becomes the resources folder, so the saved PNGs can be loaded back
        // by name.
        UnityHost.ResourcesFolder = dir;
        Texture2D shot = Resources.Load<Texture2D>("test");
        Assert.Equal(new Vector2(320, 180), new Vector2(shot.width, shot.height));
        Assert.Equal(new Color32(0, 255, 0, 255), shot.GetPixels32()[0]);
        Texture2D screen = Resources.Load<Texture2D>("test2");
        Assert.Equal(new Vector2(64, 36), new Vector2(screen.width, screen.height));
        Assert.Equal(new Color32(0, 0, 255, 255), screen.GetPixels32()[0]);
    }

    [Fact]
    public void Rect_mesh_is_a_641x360_quad_with_scaled_uvs()
    {
        GameObject go = Inactive("Quad");
        RectMesh r = Add<RectMesh>(go, m => { m.texScaleX = 2; m.texScaleY = 3; });
        go.SetActive(true);
        UnityHost.Step();
        Mesh mesh = r.GetComponent<MeshFilter>().sharedMesh;
        // The vertex order is bottom-left, bottom-right, top-left, top-right. The UVs are scaled
        // by texScaleX and texScaleY, and the two triangles share the 2-1 edge.
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(641, 0, 0), new Vector3(0, 360, 0), new Vector3(641, 360, 0) }, mesh.vertices);
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 3), new Vector2(2, 3) }, mesh.uv);
        Assert.Equal(new[] { 0, 2, 1, 2, 3, 1 }, mesh.triangles);
    }

    /// <summary>
    /// Puts a follower component of type T on a new main camera at (x,y) and sets its public
    /// "target" field through reflection, since the follower types share no base type here.
    /// </summary>
    static T Follower<T>(float x, float y, Transform target, Action<T> setup = null) where T : Component
    {
        Camera cam = Cam("Main Camera", x, y);
        T f = Add<T>(cam.gameObject, setup);
        typeof(T).GetField("target").SetValue(f, target);
        cam.gameObject.SetActive(true);
        return f;
    }

    static Transform Target(float x, float y)
    {
        GameObject t = new GameObject("Target");
        t.transform.position = new Vector3(x, y, 0);
        return t.transform;
    }

    [Fact]
    public void Follow_camera_moves_at_capped_rate_within_bounds_and_obeys_messages()
    {
        CameraFollowTarget f = Follower<CameraFollowTarget>(400, 300, Target(2000, 300));
        UnityHost.Step();
        // A target far to the right moves the camera only 3 units in one frame, so the rate is
        // capped.
        Assert.Equal(new Vector3(403, 300, -10), f.transform.position);

        BaseBehavior.MySendMessage("SetCameraFollowRate", 30f, null);
        UnityHost.Step();
        Assert.Equal(new Vector3(413, 300, -10), f.transform.position);

        BaseBehavior.MySendMessage("SetCameraBoundsRect", new Rect(0, 0, 1000, 1000), null);
        UnityHost.Step(100);
        // The camera stops at 680, which is the bounds' right edge of 1000 minus 320, half of a
        // 640-wide view.
        Assert.Equal(new Vector3(680, 300, -10), f.transform.position);

        BaseBehavior.MySendMessage("SetCameraTarget", Target(500, 400), null);
        UnityHost.Step(120);
        Assert.Equal(500f, f.transform.position.x);
        // After two seconds toward the new target, x arrives exactly while y may still be up to 3
        // units short.
        Assert.InRange(f.transform.position.y, 397f, 400f);
    }

    [Theory]
    [InlineData(322, 482, true, 322, 189)]
    [InlineData(322, 202, true, 322, 185)]
    [InlineData(-500, -500, true, 320, 180)]
    [InlineData(-500, -500, false, 319, 178)]
    public void One_step_uses_vertical_rate_and_clamps_to_bounds(float tx, float ty, bool limit, float x, float y)
    {
        CameraFollowTarget f = Follower<CameraFollowTarget>(322, 182, Target(tx, ty), c => c.limitBounds = limit);
        UnityHost.Step();
        Assert.Equal(new Vector3(x, y, -10), f.transform.position);
    }

    [Fact]
    public void Bounds_narrower_than_the_view_keep_the_top_right_edge()
    {
        // MaxX 500 and MaxY 300 give 500-320 = 180 and 300-180 = 120. The right and top edges win
        // over the origin-side minimum.
        CameraFollowTarget f = Follower<CameraFollowTarget>(400, 300, Target(400, 300), c => { c.MaxX = 500; c.MaxY = 300; });
        UnityHost.Step();
        Assert.Equal(new Vector3(180, 120, -10), f.transform.position);
    }

    [Fact]
    public void Top_down_camera_follows_or_centres_on_the_grid_cell()
    {
        Transform t = Target(400, 600);
        CameraFollowTargetTopDown f = Follower<CameraFollowTargetTopDown>(400, 300, t);
        UnityHost.Step();
        // In follow mode, one frame moves the camera 3 units toward the target, the same cap as
        // the side-view follower.
        Assert.Equal(new Vector3(400, 303, -10), f.transform.position);

        f.mode = CameraMode.Grid;
        t.position = new Vector3(350, 100, 0);
        // In grid mode, the camera goes to the grid cell holding the target rather than to the
        // target itself.
        UnityHost.Step(300);
        Assert.Equal(new Vector3(400, 135, -10), f.transform.position);
        t.position = new Vector3(510, 100, 0);
        // Crossing into the next cell makes the camera slide from 400 to 560 over several frames
        // rather than jump.
        UnityHost.Step(30);
        Near(new Vector3(450, 135, -10), f.transform.position);
        UnityHost.Step(66);
        Near(new Vector3(560, 135, -10), f.transform.position);
    }

    [Fact]
    public void The_3d_camera_moves_at_damping_speed_to_the_local_offset_and_looks_at_target()
    {
        Transform t = Target(0, 0);
        // The target's 90-degree turn about y rotates the follow offset. The camera must end at
        // (-10,2,0) and face the target.
        t.rotation = Quaternion.Euler(0, 90, 0);
        GameObject go = Inactive("Cam3D");
        go.transform.position = new Vector3(-10, 2, 5);
        Add<CameraFollowTarget3D>(go, f => f.Target = t);
        go.SetActive(true);
        UnityHost.Step(30);
        // After half a second, z has gone halfway, from 5 to 2.5.
        Assert.Equal(2.5f, go.transform.position.z, 3);
        UnityHost.Step(150);
        Near(new Vector3(-10, 2, 0), go.transform.position);
        Near((t.position - go.transform.position).normalized, go.transform.forward);
    }

    static PlatformController FloorAndPlayer(float x, float y)
    {
        Engine();
        // A wide floor at y 0, 16 high, gives the player something to stand on.
        Entity("Floor", "level", -1000, 0, 3000, 16);
        return Player(x, y);
    }

    static Transform LookAhead(float x = 0, float y = 0, Action<CameraPlayerTarget> setup = null)
    {
        Camera cam = Cam("Main Camera", x, y);
        Add<CameraPlayerTarget>(cam.gameObject, setup);
        cam.gameObject.SetActive(true);
        return cam.transform;
    }

    [Fact]
    public void Camera_leads_the_player_smooths_and_takes_influence()
    {
        PlatformController pc = FloorAndPlayer(400, 16);
        DPEntity p = pc.GetComponent<DPEntity>();
        Transform cam = LookAhead();
        UnityHost.Step(10);
        // Facing east, the camera settles 64 units ahead of the player's centre.
        Assert.Equal(new Vector3(p.centerX + 64, p.centerY, -10), cam.position);

        pc.FACING_DIR = PlatformController.FACING_WEST;
        UnityHost.Step();
        // Turning west starts a 128-unit swing. It moves one fifth per frame, so it lands exactly
        // on 64 behind after five frames.
        Assert.Equal(p.centerX + 64 - 128f / 5, cam.position.x, 3);
        UnityHost.Step(4);
        Assert.Equal(p.centerX - 64, cam.position.x);

        BaseBehavior.MySendMessage("AddCamInfluence", 90f, null);
        UnityHost.Step();
        // An influence of 90 lifts the camera by 64/5 on the first frame without changing x. The
        // next five frames bring y back to the player's centre.
        Assert.Equal(p.centerY + 64f / 5, cam.position.y, 3);
        Assert.Equal(p.centerX - 64, cam.position.x, 3);
        UnityHost.Step(5);
        Assert.Equal(p.centerY, cam.position.y);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Falling_past_freeFallTimer_looks_below_unless_reset(bool reset)
    {
        PlatformController pc = FloorAndPlayer(400, 3000);
        DPEntity p = pc.GetComponent<DPEntity>();
        // The camera starts already at its look-ahead spot, so only the fall should move it.
        // MaxHeightDifference is set to 1000.
        Transform cam = LookAhead(p.centerX + 64, p.centerY, c => c.MaxHeightDifference = 1000);
        float start = p.centerY;
        for (int i = 0; i < 80; i++)
        {
            if (reset)
                BaseBehavior.MySendMessage("ResetCamFreeTime", null, null);
            UnityHost.Step();
        }
        if (reset)
            Assert.Equal(start, cam.position.y);
        else
            Assert.True(cam.position.y < p.centerY - 100, cam.position.y + " vs " + p.centerY);
    }

    static Transform Shaker()
    {
        Camera cam = Cam("Main Camera", 0, 0);
        Add<CamShake>(cam.gameObject);
        cam.gameObject.SetActive(true);
        return cam.transform;
    }

    [Fact]
    public void Shake_moves_along_its_direction_for_its_duration_then_stops()
    {
        Transform cam = Shaker();
        // The arguments are {direction in degrees, magnitude, duration}: a 90-degree direction, 10
        // units for 0.5 s. The 30-frame loop covers the full duration.
        BaseBehavior.MySendMessage("DoShakeCamera", new float[] { 90, 10, 0.5f }, null);
        HashSet<float> ys = new HashSet<float>();
        for (int i = 0; i < 30; i++)
        {
            UnityHost.Step();
            // A vertical shake never moves x.
            Assert.Equal(0f, cam.position.x);
            ys.Add(cam.position.y);
        }
        // More than five distinct heights show the camera kept moving during the shake.
        Assert.True(ys.Count > 5);
        UnityHost.Step(2);
        Vector3 rest = cam.position;
        UnityHost.Step(30);
        // Once the shake is over, the camera stays still.
        Assert.Equal(rest, cam.position);
    }

    [Fact]
    public void A_new_shake_replaces_the_running_one()
    {
        Transform cam = Shaker();
        BaseBehavior.MySendMessage("DoShakeCamera", new float[] { 90, 10, 1f }, null);
        UnityHost.Step(12);
        // The new 0.2 s shake replaces the remaining 0.8 s of the first. After 14 more frames the
        // camera is at rest, well before the first shake would have ended.
        BaseBehavior.MySendMessage("DoShakeCamera", new float[] { 0, 10, 0.2f }, null);
        UnityHost.Step(14);
        Vector3 rest = cam.position;
        UnityHost.Step(30);
        Assert.Equal(rest, cam.position);
    }

    static Camera Zoom()
    {
        Camera cam = Cam("Main Camera", 0, 0);
        // This starting size of 100 is replaced by the first step, which the callers expect to
        // read as 180.
        cam.orthographicSize = 100;
        Add<AdjustZoom>(cam.gameObject);
        cam.gameObject.SetActive(true);
        UnityHost.Step();
        return cam;
    }

    [Fact]
    public void Zoom_button_and_messages_switch_between_sizes()
    {
        Camera cam = Zoom();
        Assert.Equal(180f, cam.orthographicSize);
        // Tab switches the size from 180 to 360, reached within one second.
        Tap(KeyCode.Tab);
        UnityHost.Step(60);
        Assert.Equal(360f, cam.orthographicSize);

        // With player controls off, Tab is ignored, but the CameraZoomSet message still switches
        // the size.
        BaseBehavior.MySendMessage("CameraZoomPlayerControls", false, null);
        Tap(KeyCode.Tab);
        UnityHost.Step(60);
        Assert.Equal(360f, cam.orthographicSize);
        BaseBehavior.MySendMessage("CameraZoomSet", true, null);
        UnityHost.Step(60);
        Assert.Equal(180f, cam.orthographicSize);
    }

    [Theory]
    [InlineData(0.1f, false, true)]
    [InlineData(-0.1f, false, false)]
    [InlineData(0f, true, false)]
    [InlineData(0.1f, true, true)]
    public void Wheel_sign_picks_the_level_before_the_button(float wheel, bool button, bool zoomedIn)
    {
        Camera cam = Zoom();
        Input.SetAxis("Mouse ScrollWheel", wheel);
        Hold(KeyCode.Tab, button);
        UnityHost.Step();
        Input.SetAxis("Mouse ScrollWheel", 0);
        Hold(KeyCode.Tab, false);
        UnityHost.Step(60);
        Assert.Equal(zoomedIn ? 180f : 360f, cam.orthographicSize);
    }

    /// <summary>
    /// Counts the two message names the bus is sent. Its methods are private, so they can only be
    /// reached by name.
    /// </summary>
    class Receiver : MonoBehaviour
    {
        public int Pings;
        public float Total;

        void Ping()
        {
            Pings++;
        }

        void Take(float v)
        {
            Total += v;
        }
    }

    static Receiver Listener(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<Receiver>();
    }

    [Fact]
    public void Messages_reach_every_listener_and_its_children_until_cleared()
    {
        Receiver a = Listener("A");
        Receiver b = Listener("B");
        Receiver child = Listener("Child", b.transform);
        Receiver other = Listener("Other");
        // A is registered for both messages and B only for Take. Other is never registered, and
        // Child is reached only through B.
        BaseBehavior.AddListener(a.gameObject, "Take");
        BaseBehavior.AddListener(b.gameObject, "Take");
        BaseBehavior.AddListener(a.gameObject, "Ping");

        BaseBehavior.MySendMessage("Take", 2f, null);
        BaseBehavior.MySendMessage("Ping", null, null);
        // Child receives Take too, although it was never registered, because messages go to a
        // listener and its children.
        Assert.Equal(new[] { 2f, 2f, 2f, 0f }, new[] { a.Total, b.Total, child.Total, other.Total });
        Assert.Equal(1, a.Pings);
        Assert.Equal(0, b.Pings);

        string listed = Captured(BaseBehavior.PrintListeners);
        // The listing shows each message followed by the listener names, each with a trailing
        // comma and space.
        Assert.Contains("Take = A, B, ", listed);
        Assert.Contains("Ping = A, ", listed);

        BaseBehavior.ClearListeners();
        // The send after ClearListeners is captured to keep its console output out of the log. A's
        // total stays at 2.
        Captured(() => BaseBehavior.MySendMessage("Take", 2f, null));
        Assert.Equal(2f, a.Total);
    }

    [Fact]
    public void Unknown_message_only_warns()
    {
        Receiver a = Listener("A");
        // An unknown message throws no exception; the bus only prints this warning with the
        // message name.
        string log = Captured(() => BaseBehavior.MySendMessage("Nobody", 1f, a));
        Assert.Contains("Warning: Mensagem não cadastrada: Nobody", log);
    }
}
