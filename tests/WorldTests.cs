/*
 * Tests drive navmesh path finding, path-following agents, leader and follower groups, fuzzy-logic
 * helpers, moving platforms, proximity-triggered sliding blocks and a sound-set manager inside a
 * simulated Unity scene. Each scene test builds objects inactive, assigns component fields,
 * activates them, then advances time with UnityHost.Step or StepSeconds and checks positions,
 * states and played clips. Builders such as NavEngine, Agent, Platform, Rider, SlidingBlock and
 * SoundManager keep that order fixed, so every field is in place before its object becomes active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : SceneTest
{
    /// <summary>
    /// The reflex corner of LMesh where squares A, B and C meet; any path that must turn round the
    /// L can only bend here, so path assertions use it as the middle waypoint.
    /// </summary>
    static readonly Vector3 Corner = new Vector3(100, 100, 0);

    // An L of three 100x100 squares, two clockwise triangles each: A [0,100]x[0,100], B [100,200]x[0,100],
    // C [100,200]x[100,200]; the inner corner is (100, 100). Polygon 0 is A's upper-left triangle.
    static Mesh LMesh()
    {
        Mesh mesh = new Mesh();
        // Indices 0..2 are the y=0 row, 3..5 the y=100 row, and 6 and 7 the top edge of C; nothing
        // covers the square [0,100]x[100,200].
        mesh.vertices = new[]
        {
            new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(200, 0, 0), new Vector3(0, 100, 0),
            new Vector3(100, 100, 0), new Vector3(200, 100, 0), new Vector3(100, 200, 0), new Vector3(200, 200, 0)
        };
        mesh.normals = Enumerable.Repeat(new Vector3(0, 0, -1), 8).ToArray();
        // Polygon n is triangle n of this list: 0 and 1 split A, 2 and 3 split B, 4 and 5 split C.
        // Neighbours share two vertex indices, e.g. 0 and 1 share edge 0-4, and 2 and 5 share edge
        // 4-5; polygon 3 touches only polygon 2.
        mesh.triangles = new[] { 0, 3, 4, 0, 4, 1, 1, 4, 5, 1, 5, 2, 4, 6, 7, 4, 7, 5 };
        return mesh;
    }

    // One triangle (0,0), (0,300), (300,0): every path inside it is a straight line.
    static Mesh Triangle()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 300, 0), new Vector3(300, 0, 0) };
        mesh.normals = Enumerable.Repeat(new Vector3(0, 0, -1), 3).ToArray();
        mesh.triangles = new[] { 0, 1, 2 };
        return mesh;
    }

    /// <summary>
    /// The ternary groups as withMesh ? (mesh ?? LMesh()) : null, so withMesh false always gives
    /// the engine no mesh, and a null mesh with withMesh true falls back to the L.
    /// </summary>
    static void NavEngine(bool withMesh = true, Mesh mesh = null)
    {
        GameObject engine = Inactive("Engine");
        Add<DPEngine>(engine, e => e.pathMesh = withMesh ? mesh ?? LMesh() : null);
        engine.SetActive(true);
    }

    /// <summary>
    /// Precondition: a DPEntity must be on the object once T is added, because SetHitbox is called
    /// on GetComponent's result before activation.
    /// </summary>
    static T Agent<T>(string name, float x, float y, Action<T> setup = null) where T : Component
    {
        GameObject go = Inactive(name);
        go.transform.position = new Vector3(x, y, 0);
        T c = Add(go, setup);
        go.GetComponent<DPEntity>().SetHitbox(8, 8);
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void Navmesh_path_is_funnelled_around_the_inner_corner()
    {
        // A straight line from (10,50) to (150,190) would cross the uncovered top-left square, so
        // the path has to bend.
        PathFinding nav = new PathFinding(LMesh());
        List<int> polygons = new List<int>();

        LinkedList<Vector3> path = nav.GetPath(10, 50, 150, 190, polygons);

        // The corridor passes through shared edges 0-4, 1-4, 4-5 and 4-7 and never enters the
        // dead-end polygon 3.
        Assert.Equal(new[] { 0, 1, 2, 5, 4 }, polygons);
        Assert.Equal(new[] { new Vector3(10, 50, 0), Corner, new Vector3(150, 190, 0) }, path);
        // (150,190) lies above C's diagonal y=x, in polygon 4; (50,150) is in the uncovered
        // square, and without the nearest flag a miss returns -1.
        Assert.Equal(4, nav.FindPolygonInPosition(new Vector3(150, 190, 0)));
        Assert.Equal(-1, nav.FindPolygonInPosition(new Vector3(50, 150, 0)));
    }

    [Fact]
    public void Path_to_an_unreachable_polygon_leads_to_the_nearest_reachable_one()
    {
        Mesh mesh = LMesh();
        // Appends a triangle at x 300..400 whose indices 8, 9, 10 are shared with no L polygon, so
        // the new polygon 6 has no neighbours.
        mesh.vertices = mesh.vertices.Concat(new[] { new Vector3(300, 0, 0), new Vector3(300, 100, 0), new Vector3(400, 0, 0) }).ToArray();
        // Normals must be regrown to the new vertex count of 11.
        mesh.normals = Enumerable.Repeat(new Vector3(0, 0, -1), 11).ToArray();
        mesh.triangles = mesh.triangles.Concat(new[] { 8, 9, 10 }).ToArray();
        List<int> polygons = new List<int>();
        new PathFinding(mesh).GetPath(10, 50, 310, 10, polygons);
        // The target (310,10) lies in unreachable polygon 6, so the corridor stops at polygon 3,
        // whose vertex (200,0) is the reachable point closest to it.
        Assert.Equal(new[] { 0, 1, 2, 3 }, polygons);
    }

    [Fact]
    public void Nearest_polygon_to_a_point_off_the_mesh_can_be_polygon_0()
    {
        PathFinding nav = new PathFinding(LMesh());

        // (-50,60) is nearest A's left edge x=0, which only polygon 0 has; a result of 0 must stay
        // apart from the -1 miss value. (250,-10) is nearest vertex (200,0), used only by polygon
        // 3.
        Assert.Equal(0, nav.FindPolygonInPosition(new Vector3(-50, 60, 0), true));
        Assert.Equal(3, nav.FindPolygonInPosition(new Vector3(250, -10, 0), true));
    }

    [Theory]
    [InlineData(10, 50, 300, 300, false, false)]
    [InlineData(10, 50, 300, 300, true, false)]
    [InlineData(-50, 60, 150, 190, false, false)]
    [InlineData(-50, 60, 150, 190, true, true)]
    public void Only_the_start_of_a_path_may_lie_off_the_mesh(float x0, float y0, float x1, float y1, bool near, bool found)
    {
        // A null polygon list is accepted when the corridor is not wanted.
        LinkedList<Vector3> path = new PathFinding(LMesh()).GetPath(x0, y0, x1, y1, null, near);

        if (!found)
        {
            Assert.Null(path);
            return;
        }
        // The first waypoint is the requested start itself, even though (-50,60) lies off the
        // mesh.
        Assert.Equal(new[] { new Vector3(x0, y0, 0), Corner, new Vector3(x1, y1, 0) }, path);
    }

    [Fact]
    public void Priority_queue_keeps_insertion_order_and_drops_a_priority_emptied_by_replace()
    {
        // Type arguments are priority first (float), item second (int); Enqueue takes the item,
        // then the priority.
        PriorityQueue<float, int> queue = new PriorityQueue<float, int>();
        queue.Enqueue(1, 5f);
        queue.Enqueue(2, 5f);
        queue.Enqueue(3, 1f);

        // Moves item 3 from priority 1 to 5, leaving priority 1 without items; item 3 joins the
        // end of priority 5's items, behind 1 and 2.
        queue.Replace(3, 1f, 5f);

        Assert.Equal(new[] { 1, 2, 3 }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
        // After three dequeues nothing is left, so the emptied priority 1 does not linger as an
        // empty entry.
        Assert.True(queue.IsEmpty);
    }

    [Fact]
    public void Agent_walks_the_path_through_the_corner_and_reaches_its_target()
    {
        NavEngine();
        DoPathfind agent = Agent<DoPathfind>("Agent", 10, 50);
        DPPathfinder finder = agent.GetComponent<DPPathfinder>();

        agent.SetTarget(150, 190);
        float nearestToCorner = float.MaxValue;
        // The 400-step cap keeps a stuck agent from looping forever; the loop records the agent's
        // closest approach to Corner on the way.
        for (int i = 0; i < 400 && !finder.ReachedTarget; i++)
        {
            UnityHost.Step();
            nearestToCorner = Mathf.Min(nearestToCorner, (agent.transform.position - Corner).magnitude);
        }

        Assert.True(finder.ReachedTarget);
        // A closest approach under 6 shows the agent went round the corner instead of cutting
        // across the missing square.
        Assert.True(nearestToCorner < 6, "nearest to corner " + nearestToCorner);
        Assert.True((agent.transform.position - new Vector3(150, 190, 0)).magnitude < finder.Radius + 1);
    }

    [Fact]
    public void DoPathfind2_reports_the_direction_to_each_waypoint()
    {
        NavEngine();
        DoPathfind2 agent = Agent<DoPathfind2>("Agent", 10, 50);

        agent.SetTarget(150, 190);
        UnityHost.Step();
        // After one step desloc is the unit vector from the start to the first waypoint: Corner -
        // (10,50) = (90,50). The unchanged position shows DoPathfind2 only reports the direction
        // and does not move the agent.
        Assert.Equal(new Vector3(90, 50, 0).normalized, agent.desloc);
        Assert.Equal(new Vector3(10, 50, 0), agent.transform.position);

        // Placing the agent on Corner lets it advance to the last waypoint; after two steps desloc
        // is (150,190) - (100,100) = (50,90), normalized.
        agent.transform.position = Corner;
        UnityHost.Step(2);
        Assert.Equal(new Vector3(50, 90, 0).normalized, agent.desloc);
        Assert.False(agent.Reached());

        agent.transform.position = new Vector3(150, 190, 0);
        UnityHost.Step();
        Assert.True(agent.Reached());
    }

    [Theory]
    [InlineData(true, 10, 50, 300, 300, false)]
    [InlineData(false, 10, 50, 150, 190, false)]
    [InlineData(true, -20, 60, 150, 190, true)]
    public void Agent_needs_a_mesh_and_a_target_on_it_but_may_start_off_it(bool mesh, float x, float y, float tx, float ty, bool reaches)
    {
        NavEngine(mesh);
        DoPathfind agent = Agent<DoPathfind>("Agent", x, y);

        agent.SetTarget(tx, ty);
        UnityHost.Step(400);

        Assert.Equal(reaches, agent.GetComponent<DPPathfinder>().ReachedTarget);
        // When no path exists, the agent must not have moved at all.
        if (!reaches)
            Assert.Equal(new Vector3(x, y, 0), agent.transform.position);
    }

    [Fact]
    public void Leader_approaches_the_player_followers_keep_near_it_and_a_new_leader_takes_over()
    {
        // A single triangle makes every path a straight line, so distances depend only on the
        // following and approach rules.
        NavEngine(true, Triangle());
        DPEntity player = Entity("player", "player", 150, 100, 10, 10);
        FollowLeader leader = Agent<FollowLeader>("Leader", 20, 30, f => f.isLeader = true);
        FollowLeader first = Agent<FollowLeader>("F1", 10, 40);
        FollowLeader second = Agent<FollowLeader>("F2", 30, 60);

        UnityHost.Step(600);

        Assert.Same(leader, first.Leader);
        // The leader is expected to settle between 78 and 84 from the player's centre, not on top
        // of it.
        Assert.InRange((leader.transform.position - player.Center).magnitude, 78f, 84f);
        foreach (FollowLeader f in new[] { first, second })
            Assert.InRange((f.transform.position - leader.transform.position).magnitude, 40f, 50f);

        // With the leader destroyed, F1 is expected to become leader and F2 to follow it.
        UnityEngine.Object.Destroy(leader.gameObject);
        UnityHost.Step(600);

        Assert.True(first.isLeader);
        Assert.Same(first, second.Leader);
        Assert.InRange((first.transform.position - player.Center).magnitude, 78f, 84f);
    }

    [Fact]
    public void Leader_stays_while_the_player_is_beyond_MaxDistanceToPlayer()
    {
        NavEngine();
        // The player sits about 219 from the leader (sqrt(160² + 150²)), beyond the 200 limit set
        // below, so the leader must not move.
        Entity("player", "player", 180, 180, 10, 10);
        FollowLeader leader = Agent<FollowLeader>("Leader", 20, 30, f => { f.isLeader = true; f.MaxDistanceToPlayer = 200; });

        UnityHost.Step(60);

        Assert.Equal(new Vector3(20, 30, 0), leader.transform.position);
    }

    [Fact]
    public void Fuzzy_memberships_hedges_and_operators()
    {
        // Expected values follow linear ramps: grade (3-2)/(6-2) = 0.25, reverse 1 - 0.25 = 0.75,
        // triangle rising (3-2)/(4-2) = 0.5 and falling (8-7)/(8-4) = 0.25, trapezoid rising
        // (1-0)/2 and falling (6-5)/2, both 0.5.
        Assert.Equal(0.25f, FuzzyIA.FuzzyGrade(3, 2, 6), 5);
        Assert.Equal(0.75f, FuzzyIA.FuzzyReverseGrade(3, 2, 6), 5);
        Assert.Equal(0.5f, FuzzyIA.FuzzyTriangle(3, 2, 4, 8), 5);
        Assert.Equal(0.25f, FuzzyIA.FuzzyTriangle(7, 2, 4, 8), 5);
        Assert.Equal(0.5f, FuzzyIA.FuzzyTrapezoid(1, 0, 2, 4, 6), 5);
        Assert.Equal(0.5f, FuzzyIA.FuzzyTrapezoid(5, 0, 2, 4, 6), 5);
        // Very squares (0.5 → 0.25) and NotVery takes the square root (0.25 → 0.5); AND is min, OR
        // is max, NOT is 1 - x, and ProbOR is a + b - ab = 1.1 - 0.24 = 0.86.
        Assert.Equal(0.25f, FuzzyIA.FuzzyHedgeVery(0.5f), 5);
        Assert.Equal(0.5f, FuzzyIA.FuzzyHedgeNotVery(0.25f), 5);
        Assert.Equal(0.3f, FuzzyIA.FuzzyAND(0.3f, 0.8f), 5);
        Assert.Equal(0.8f, FuzzyIA.FuzzyOR(0.3f, 0.8f), 5);
        Assert.Equal(0.7f, FuzzyIA.FuzzyNOT(0.3f), 5);
        Assert.Equal(0.86f, FuzzyIA.FuzzyProbOR(0.3f, 0.8f), 5);
    }

    [Theory]
    [InlineData("grade", 2, 0)]
    [InlineData("grade", 6, 1)]
    [InlineData("reverse", 2, 1)]
    [InlineData("reverse", 6, 0)]
    [InlineData("triangle", 2, 0)]
    [InlineData("triangle", 4, 1)]
    [InlineData("triangle", 8, 0)]
    [InlineData("trapezoid", 0, 0)]
    [InlineData("trapezoid", 2, 1)]
    [InlineData("trapezoid", 4, 1)]
    [InlineData("trapezoid", 6, 0)]
    [InlineData("probor", 2, 1)]
    public void Fuzzy_memberships_at_their_bounds(string function, float x, float expected)
    {
        // Any other function name falls through to ProbOR.
        float value = function == "grade" ? FuzzyIA.FuzzyGrade(x, 2, 6)
            : function == "reverse" ? FuzzyIA.FuzzyReverseGrade(x, 2, 6)
            : function == "triangle" ? FuzzyIA.FuzzyTriangle(x, 2, 4, 8)
            : function == "trapezoid" ? FuzzyIA.FuzzyTrapezoid(x, 0, 2, 4, 6)
            : FuzzyIA.FuzzyProbOR(x, 0);

        Assert.Equal(expected, value);
    }

    static PlatformController Rider(float x, float y)
    {
        // The player is built with its last flag false and is activated only after its
        // ground-detector child and PlatformController are attached.
        DPEntity player = Entity("player", "player", x, y, 10, 20, false);
        Entity("groundDetector", null, x, y, 10, 1, false, player.transform).gameObject.SetActive(true);
        PlatformController controller = player.gameObject.AddComponent<PlatformController>();
        player.gameObject.SetActive(true);
        return controller;
    }

    static PlataformaMove Platform(int endState, AudioClip endClip)
    {
        GameObject go = Inactive("Platform");
        Add<DPEntity>(go, e => e.SetHitbox(40, 8));
        Add<Animator>(go);
        Add<AudioSource>(go);
        PlataformaMove platform = Add<PlataformaMove>(go, p => { p.endState = endState; p.platformEnd = endClip; });
        go.SetActive(true);
        return platform;
    }

    /// <summary>
    /// Stops after 1200 steps, so a state that never changes fails the assertions that follow
    /// instead of hanging the test.
    /// </summary>
    static void StepWhile(Func<bool> condition)
    {
        for (int i = 0; i < 1200 && condition(); i++)
            UnityHost.Step();
    }

    [Fact]
    public void Platform_eases_up_and_back_carrying_its_rider_then_ends_and_drops_it()
    {
        NavEngine(false);
        AudioClip end = AudioClip.Create("end", 4410, 1, 44100, false);
        // endState -1 is the ending case: the platform stops for good, fires OnEnd and plays the
        // end clip.
        PlataformaMove platform = Platform(-1, end);
        PlatformController rider = Rider(10, 10);
        Animator anim = platform.GetComponent<Animator>();
        int ended = 0;
        platform.OnEnd += () => ended++;

        UnityHost.Step(30);
        Assert.Equal(1, anim.GetInteger("state"));
        // State 0 is the trip up, which should stop between 98 and 100; the rider is then parented
        // to the platform and rests 8 above it, the platform's hitbox height.
        StepWhile(() => platform.state == 0);
        Assert.InRange(platform.transform.position.y, 98f, 100f);
        Assert.Same(platform.transform, rider.transform.parent);
        Assert.Equal(platform.transform.position.y + 8, rider.transform.position.y);

        // State 1 is the return trip; with endState -1 it ends in state -1, with OnEnd raised
        // once, the animator back at 0 and exactly one clip played.
        StepWhile(() => platform.state == 1);
        Assert.Equal(-1, platform.state);
        Assert.Equal(1, ended);
        Assert.Equal(0, anim.GetInteger("state"));
        Assert.Same(end, platform.GetComponent<AudioSource>().playedClips.Single());
        Assert.Equal(platform.transform.position.y + 8, rider.transform.position.y);

        // Walking right for 60 steps carries the rider past the platform's 40-wide hitbox, after
        // which it is no longer parented.
        Hold(KeyCode.RightArrow);
        UnityHost.Step(60);
        Assert.Null(rider.transform.parent);
        Assert.True(rider.transform.position.x > 40);
    }

    [Theory]
    [InlineData(0, 1, true)]
    [InlineData(2, 2, false)]
    public void Platform_end_state_loops_or_stops_without_OnEnd(int endState, int anim, bool movesAgain)
    {
        NavEngine(false);
        PlataformaMove platform = Platform(endState, null);
        int ended = 0;
        platform.OnEnd += () => ended++;
        StepWhile(() => platform.state == 0);
        StepWhile(() => platform.state == 1);
        float arrived = platform.transform.position.y;

        UnityHost.Step(120);

        Assert.Equal(endState, platform.state);
        Assert.Equal(anim, platform.GetComponent<Animator>().GetInteger("state"));
        Assert.Equal(movesAgain, platform.transform.position.y > arrived + 10);
        Assert.Equal(0, ended);
        Assert.Empty(UnityHost.PlayedClips);
    }

    static DPEntity SlidingBlock(EasingType easing, out DPEntity area)
    {
        GameObject go = Inactive("Area");
        area = Add<DPEntity>(go, e => e.SetHitbox(50, 50));
        Add<AudioSource>(go, a => a.clip = AudioClip.Create("slide", 4410, 1, 44100, false));
        // OrigemOffset places the block 40 below its set position of (100,0) while the player is
        // away; time 1 is the length of each slide.
        Add<MoveParaPosicaoQuandoPerto>(go, m => { m.OrigemOffset = new Vector3(0, -40, 0); m.time = 1; m.easingType = easing; });
        DPEntity block = Entity("bloco", null, 100, 0, 16, 16, true, go.transform);
        go.SetActive(true);
        return block;
    }

    [Fact]
    public void Block_slides_into_place_while_the_player_overlaps_and_back_when_it_leaves()
    {
        NavEngine(false);
        DPEntity player = Entity("Player", "player", 200, 0, 10, 10);
        DPEntity area;
        DPEntity block = SlidingBlock(EasingType.Linear, out area);
        UnityHost.Step(10);
        // With the player outside the area, the block rests at its origin offset, (100,-40).
        Assert.Equal(new Vector3(100, -40, 0), block.transform.position);

        player.transform.position = new Vector3(10, 10, 0);
        UnityHost.Step(30);
        // -20 is halfway from -40 to 0, so with linear easing 30 steps cover half the slide and 70
        // steps finish it.
        Assert.Equal(-20f, block.y, 3);
        UnityHost.Step(40);
        Assert.Equal(new Vector3(100, 0, 0), block.transform.position);

        player.transform.position = new Vector3(200, 0, 0);
        UnityHost.Step(30);
        Assert.Equal(-20f, block.y, 3);
        UnityHost.Step(40);
        Assert.Equal(new Vector3(100, -40, 0), block.transform.position);
        // One slide clip plays per slide: once in and once back out.
        Assert.Equal(2, area.GetComponent<AudioSource>().playedClips.Count);
    }

    [Theory]
    [InlineData("Player", EasingType.QuadIn, -30)]
    [InlineData("player", EasingType.Linear, -40)]
    public void Block_slide_follows_its_easing_and_needs_an_entity_named_Player(string playerName, EasingType easing, float halfwayY)
    {
        NavEngine(false);
        DPEntity player = Entity(playerName, "player", 200, 0, 10, 10);
        DPEntity area;
        DPEntity block = SlidingBlock(easing, out area);
        UnityHost.Step();

        player.transform.position = new Vector3(10, 10, 0);
        UnityHost.Step(30);

        Assert.Equal(halfwayY, block.y, 3);
    }

    static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

    static DPSoundManager SoundManager()
    {
        GameObject go = Inactive("Sound");
        DPSoundManager manager = Add<DPSoundManager>(go, m => m.SoundSets = new List<SoundSet>
        {
            new SoundSet { name = "sfx", clips = new List<AudioClip> { Clip("a"), Clip("b") } },
            new SoundSet { name = "rnd", type = SetType.Random, ChangePitch = true, pan = -0.5f, clips = new List<AudioClip> { Clip("c"), Clip("d") } },
            new SoundSet { name = "music", clips = new List<AudioClip> { Clip("m") } },
            new SoundSet { name = "empty", clips = new List<AudioClip>() }
        });
        go.SetActive(true);
        return manager;
    }

    /// <summary>
    /// Throws if the source has played nothing yet.
    /// </summary>
    static string LastPlayed(AudioSource source) { return source.playedClips[source.playedClips.Count - 1].name; }

    [Fact]
    public void Sound_sets_play_in_order_at_random_by_name_as_music_and_fade()
    {
        DPSoundManager sound = SoundManager();
        AudioSource sfx = sound.GetSource("sfx");
        Assert.Same(sound, DPSoundManager.instance);
        // Each set gets its own child object named "Sound_set_" plus the set name, carrying a
        // FadeSource.
        Assert.Equal("Sound_set_sfx", sfx.gameObject.name);
        Assert.NotNull(sfx.GetComponent<FadeSource>());

        sound.PlaySoundSet("sfx");
        sound.PlaySoundSet("sfx");
        sound.PlaySoundSet("sfx");
        sound.PlaySoundSet("sfx", "c");
        // The in-order set cycles a, b, a; a clip given by name plays even when it belongs to
        // another set, as c does here.
        Assert.Equal(new[] { "a", "b", "a", "c" }, sfx.playedClips.Select(c => c.name));
        sound.PlaySoundSet("sfx", "b", 1.5f, 1f);
        Assert.Equal(1.5f, sfx.pitch);

        AudioSource rnd = sound.GetSource("rnd");
        sound.PlaySoundSet("rnd");
        Assert.Contains(LastPlayed(rnd), new[] { "c", "d" });
        Assert.InRange(rnd.pitch, 0.9f, 1.1f);
        Assert.Equal(-0.5f, rnd.pan);

        // The position overload plays on a separate "One shot audio" object at that point; the
        // clip is b, the next in-order clip of sfx after a, b, a.
        sound.PlaySoundSet("sfx", new Vector3(5, 6, 0));
        Assert.Equal(new Vector3(5, 6, 0), GameObject.Find("One shot audio").transform.position);
        Assert.Equal("b", UnityHost.PlayedClips.Last().name);

        AudioSource music = sound.GetSource("music");
        sound.PlayMusic("music", 0.5f);
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal("m", music.clip.name);
        Assert.Equal(0.5f, music.volume);
        sound.SetVolume("sfx", 0.3f);
        Assert.Equal(0.3f, sfx.volume);

        // Fades from 0.5 to 0 over 1 second and stops the source at the end; at half time the
        // volume should be near 0.25.
        sound.FadeSet("music", 0, 1, true);
        UnityHost.StepSeconds(0.5f);
        Assert.InRange(music.volume, 0.2f, 0.3f);
        UnityHost.StepSeconds(0.6f);
        Assert.Equal(0f, music.volume);
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void A_new_fade_replaces_a_running_one()
    {
        DPSoundManager sound = SoundManager();
        AudioSource music = sound.GetSource("music");
        sound.PlayMusic("music");

        sound.FadeSet("music", 0, 2);
        UnityHost.StepSeconds(0.5f);
        // A zero-length fade to 0.8 replaces the first fade at once; a second later the first fade
        // no longer drives the volume, and the source is still playing.
        sound.FadeSet("music", 0.8f, 0);
        UnityHost.StepSeconds(1);

        Assert.Equal(0.8f, music.volume);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void Unknown_sets_play_nothing_but_setting_their_volume_throws()
    {
        DPSoundManager sound = SoundManager();

        sound.PlaySoundSet("nope");
        sound.PlaySoundSet("nope", "a");
        sound.PlaySoundSet("nope", Clip("x"));
        sound.PlaySoundSet("nope", Vector3.zero);
        sound.PlaySoundSet("nope", 2f, 1f);
        sound.PlayMusic("nope");
        sound.PlayMusic("nope", "m");

        // The play calls skip unknown names without playing anything, but SetVolume and FadeSet
        // look the name up directly and throw KeyNotFoundException.
        Assert.Empty(UnityHost.PlayedClips);
        Assert.Null(sound.GetSet("nope"));
        Assert.Null(sound.GetSource("nope"));
        Assert.Throws<KeyNotFoundException>(() => sound.SetVolume("nope", 1));
        Assert.Throws<KeyNotFoundException>(() => sound.FadeSet("nope", 1, 1));
    }

    [Fact]
    public void An_empty_set_plays_named_clips_of_other_sets_but_has_none_of_its_own()
    {
        DPSoundManager sound = SoundManager();

        // A named clip is found in any set and plays on the empty set's own source; with no clips
        // of its own, the plain play throws DivideByZeroException and PlayMusic throws
        // ArgumentOutOfRangeException.
        sound.PlaySoundSet("empty", "m");
        Assert.Equal("m", LastPlayed(sound.GetSource("empty")));
        Assert.Throws<DivideByZeroException>(() => sound.PlaySoundSet("empty"));
        Assert.Throws<ArgumentOutOfRangeException>(() => sound.PlayMusic("empty"));
    }
}
