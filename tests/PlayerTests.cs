/*
 * Drives the player movement components through scripted frames and checks where they end up. Each
 * test builds a small scene from level, one-way, stair and wall entities and spawns a controller.
 * It then presses keys with Hold and Tap, advances time with UnityHost.Step, and asserts
 * positions, velocities, flags and how often events fired. Helpers such as Standing, Classic,
 * Stepper, TopDown and Croucher configure a component on an inactive object before activating it,
 * then step a couple of frames so it settles before input starts. Peak and Record turn a run of
 * frames into a single measurement for the assertions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Engine() runs once per test before any helper
    /// creates entities.
    /// </summary>
    public PlayerTests()
    {
        Engine();
    }

    /// <summary>
    /// Places the floor whose top the assertions treat as y 16, spawns the player there and steps
    /// two frames so it has landed before the caller acts. setup is forwarded to Player, which is
    /// how Air_jumps_up_to_MaxJumps sets MaxJumps.
    /// </summary>
    internal static PlatformController Standing(Action<PlatformController> setup = null)
    {
        Entity("Floor", "level", -600, 0, 1200, 16);
        PlatformController pc = Player(0, 16, setup);
        UnityHost.Step(2);
        return pc;
    }

    private static float Y(Component c) { return c.transform.position.y; }

    /// <summary>
    /// Returns the highest y seen while jump is pressed from the start and released once i reaches
    /// holdFrames. With holdFrames equal to frames, as in Peak(pc, 70, 70), the key stays down for
    /// the whole run; with 1 it is let go after the first step, giving a short hop. The starting y
    /// counts, so a jump that never happens returns the current height.
    /// </summary>
    private static float Peak(Component c, int frames, int holdFrames, KeyCode jump = KeyCode.Z)
    {
        float top = Y(c);
        Hold(jump);
        for (int i = 0; i < frames; i++)
        {
            if (i == holdFrames)
                Hold(jump, false);
            UnityHost.Step();
            top = Mathf.Max(top, Y(c));
        }
        // The extra release and step leave the key up for a frame, so a later Peak or Tap reads as
        // a new press rather than a continued hold.
        Hold(jump, false);
        UnityHost.Step();
        return top;
    }

    [Fact]
    public void Walks_and_jumps_higher_while_jump_is_held()
    {
        PlatformController pc = Standing();
        int jumps = 0, landings = 0;
        pc.OnStartJump += () => jumps++;
        pc.OnHitGround += () => landings++;
        Hold(KeyCode.RightArrow);
        UnityHost.Step(30);
        Hold(KeyCode.RightArrow, false);
        // Thirty frames of walking right must turn the player east and carry it between 50 and 60
        // pixels.
        Assert.Equal(PlatformController.FACING_EAST, pc.FACING_DIR);
        Assert.InRange(pc.transform.position.x, 50f, 60f);

        // A held jump must clear 85 and a one-frame tap stay between 60 and 75, so height depends
        // on hold time; each Peak must end back on the floor at exactly 16.
        float held = Peak(pc, 70, 70);
        float tapped = Peak(pc, 70, 1);
        Assert.InRange(held, 85f, 100f);
        Assert.InRange(tapped, 60f, 75f);
        Assert.True(pc.OnGround);
        Assert.Equal(16f, Y(pc));
        // One jump and one landing per Peak, with no extra events while walking.
        Assert.Equal(2, jumps);
        Assert.Equal(2, landings);
    }

    [Theory]
    [InlineData(100f)]
    [InlineData(16f)]
    public void PlatformController_one_way_platform_holds_from_above_and_lets_through_from_below(float startY)
    {
        // The ledge spans x -50 to 50 with its top at 58; the player starts either above it at 100
        // or on the floor beneath it.
        Entity("Floor", "level", -600, 0, 1200, 16);
        Entity("Ledge", "OneWayPlatform", -50, 50, 100, 8);
        PlatformController pc = Player(0, startY);
        UnityHost.Step(2);
        // Jump is held for 90 frames in both cases: from below the player must pass up through the
        // ledge and land on it, from above it must not fall through, and both end on the ledge at
        // 58.
        Hold(KeyCode.Z);
        UnityHost.Step(90);
        Assert.Equal(58f, Y(pc));
        Assert.True(pc.OnGround);
    }

    [Theory]
    [InlineData(5, 1, false)]
    [InlineData(20, 0, false)]
    [InlineData(5, 1, true)]
    public void Coyote_time_keeps_a_jump_for_a_moment_after_the_ground_goes(int framesAfter, int expectedJumps, bool jumpedBefore)
    {
        PlatformController pc = Standing();
        // The jumpedBefore case repeats the 5 frame check after a full jump and landing, so the
        // grace period must come back on landing.
        if (jumpedBefore)
            Peak(pc, 70, 70);
        int jumps = 0;
        pc.OnStartJump += () => jumps++;
        // Turning off collision on the first level entity removes the floor under the standing
        // player. Five frames later a tapped jump must still count once; after 20 frames it must
        // not.
        DPEngine.TypeFirst("level").collidable = false;
        UnityHost.Step(framesAfter);
        Tap(KeyCode.Z);
        Assert.Equal(expectedJumps, jumps);
    }

    [Theory]
    [InlineData(5, 1)]
    [InlineData(12, 0)]
    public void Jump_pressed_just_above_the_ground_snaps_down_through_the_ground_detector(int withinPixels, int expectedTolerated)
    {
        PlatformController pc = Standing();
        int tolerated = 0, jumps = 0;
        pc.OnJumpTolera += () => tolerated++;
        pc.OnStartJump += () => jumps++;
        Tap(KeyCode.Z);
        // Steps until the player is falling and no more than withinPixels above the floor top at
        // 16, capped at 60 frames so a missed window cannot loop forever.
        for (int i = 0; i < 60 && !(pc.Velocity.y < 0 && Y(pc) - 16 <= withinPixels); i++)
            UnityHost.Step();
        // Integer division: withinPixels 5 gives 2 and 12 gives 6, proving the player is still
        // airborne at the second tap. With 5 pixels that press must be tolerated and start a
        // second jump; with 12 it is ignored and only the first jump counts.
        Assert.True(Y(pc) > 16 + withinPixels / 2);
        Tap(KeyCode.Z);
        Assert.Equal(expectedTolerated, tolerated);
        Assert.Equal(1 + expectedTolerated, jumps);
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(2, 2)]
    public void Air_jumps_up_to_MaxJumps(int maxJumps, int expectedActions)
    {
        // The first jump is tapped on the ground and Peak taps again 15 frames later in the air.
        // OnJumpAction must fire once per allowed jump, and only with MaxJumps 2 does the air jump
        // lift the peak past 80.
        PlatformController pc = Standing(p => p.MaxJumps = maxJumps);
        int actions = 0;
        pc.OnJumpAction += () => actions++;
        Tap(KeyCode.Z);
        UnityHost.Step(15);
        float top = Peak(pc, 40, 1);
        Assert.Equal(expectedActions, actions);
        Assert.Equal(maxJumps > 1, top > 80f);
    }

    [Fact]
    public void Wall_slide_slows_the_fall_and_wall_jump_pushes_away()
    {
        // The wall starts at x 40; jumping while holding right must leave the player pressed
        // against it at exactly x 24.
        Entity("Wall", "level", 40, 16, 16, 300);
        PlatformController pc = Standing();
        int slides = 0, wallDir = 0;
        pc.OnSliding += d => slides++;
        pc.OnWallJumpAction += d => wallDir = d;
        Hold(KeyCode.RightArrow);
        Tap(KeyCode.Z);
        UnityHost.Step(30);
        // After 30 frames OnSliding must have fired and the fall speed must be held between -2 and
        // -0.5.
        Assert.True(slides > 0);
        Assert.InRange(pc.Velocity.y, -2f, -0.5f);
        Assert.Equal(24f, pc.transform.position.x);

        // Jumping off the wall while right is still held must report direction 1 through
        // OnWallJumpAction and carry the player left of x 20 within 8 frames.
        Tap(KeyCode.Z);
        UnityHost.Step(8);
        Assert.Equal(1, wallDir);
        Assert.True(pc.transform.position.x < 20f);
    }

    [Theory]
    [InlineData("key", 16f)]
    [InlineData("double tap", 16f)]
    [InlineData("double tap at 120 fps", 16f)]
    [InlineData("key", 200f)]
    public void Dash_by_key_double_tap_and_in_the_air(string how, float startY)
    {
        Entity("Floor", "level", -600, 0, 1200, 16);
        PlatformController pc = Player(0, startY);
        UnityHost.Step(2);
        int dashes = 0;
        pc.OnDashStart += () => dashes++;
        float y = Y(pc);
        // Three triggers are covered: holding C, tapping right and holding it again 3 frames
        // later, and the same double tap fed through DoubleTapAt120.
        if (how == "key")
        {
            Hold(KeyCode.C);
        }
        else if (how == "double tap at 120 fps")
        {
            DoubleTapAt120(KeyCode.RightArrow);
        }
        else
        {
            Tap(KeyCode.RightArrow);
            UnityHost.Step(3);
            Hold(KeyCode.RightArrow);
        }
        // Each trigger must start exactly one dash with horizontal speed above 4. Y must not
        // change over the 10 frames, which at startY 200 means the dash keeps the player from
        // falling.
        UnityHost.Step(10);
        Assert.Equal(1, dashes);
        Assert.True(pc.Velocity.x > 4f);
        Assert.Equal(y, Y(pc));
    }

    [Fact]
    public void Ladder_is_climbed_without_gravity_and_left_by_jumping()
    {
        // The ladder is a Stair entity covering the spawn column from the floor top up.
        Entity("Ladder", "Stair", 0, 16, 16, 200);
        PlatformController pc = Standing();
        int enter = 0, exit = 0;
        pc.OnEnterLadder += () => enter++;
        pc.OnExitLadder += () => exit++;
        Hold(KeyCode.UpArrow);
        UnityHost.Step(30);
        Hold(KeyCode.UpArrow, false);
        // Five frames after releasing up let the climb stop. The next 20 frames must leave y
        // exactly unchanged, which only holds while gravity is off on the stair.
        UnityHost.Step(5);
        float y = Y(pc);
        UnityHost.Step(20);
        Assert.True(pc.IsOnStair());
        Assert.True(y > 40f);
        Assert.Equal(y, Y(pc));

        // A jump must leave the ladder immediately, and enter and exit must each have fired
        // exactly once.
        Tap(KeyCode.Z);
        Assert.False(pc.IsOnStair());
        Assert.Equal(1, enter);
        Assert.Equal(1, exit);
    }

    [Theory]
    [InlineData(2, true)]
    [InlineData(3, false)]
    public void Walks_up_steps_of_at_most_two_pixels(int height, bool climbs)
    {
        // The step starts at x 30 on the floor top. A 2 pixel step must be walked onto, ending at
        // y 18 past x 30, while a 3 pixel step must stop the player at 16 short of it.
        Entity("Step", "level", 30, 16, 100, height);
        PlatformController pc = Standing();
        Hold(KeyCode.RightArrow);
        UnityHost.Step(40);
        Assert.Equal(climbs ? 16f + height : 16f, Y(pc));
        Assert.Equal(climbs, pc.transform.position.x > 30f);
    }

    [Theory]
    [InlineData("TravaControle", "DestravaControle")]
    [InlineData("FreezePlayer", "UnfreezePlayer")]
    public void Lock_messages_stop_and_release_the_controls(string lockMessage, string unlockMessage)
    {
        PlatformController pc = Standing();
        // The lock is sent before any input, so the tap and the held right and jump must all be
        // ignored, leaving the player at exactly (0, 16, 0).
        BaseBehavior.MySendMessage(lockMessage, null, null);
        Tap(KeyCode.RightArrow);
        UnityHost.Step();
        Hold(KeyCode.RightArrow);
        Hold(KeyCode.Z);
        UnityHost.Step(10);
        Assert.Equal(new Vector3(0, 16, 0), pc.transform.position);

        // Right is still held at the unlock, so the next 10 frames must move the player right
        // without a new press.
        BaseBehavior.MySendMessage(unlockMessage, null, null);
        UnityHost.Step(10);
        Assert.True(pc.transform.position.x > 0f);
    }

    /// <summary>
    /// Builds a top-down grid walker with a 10 by 10 hitbox and gravity off, at the origin with no
    /// floor. Both components are configured while the object is inactive, so their fields are set
    /// before it wakes.
    /// </summary>
    private static PlatformController TopDown()
    {
        GameObject go = Inactive("Hero");
        Add<DPEntity>(go, d => { d._type = "player"; d.SetHitbox(10, 10); });
        PlatformController pc = Add<PlatformController>(go, p => { p.isTopDown = true; p.isTopDownGrid = true; p.useGravity = false; });
        go.SetActive(true);
        return pc;
    }

    [Fact]
    public void Grid_mode_moves_one_cell_per_press_with_events()
    {
        PlatformController pc = TopDown();
        List<string> events = new List<string>();
        pc.OnGridMoveStart += d => events.Add("start " + d);
        // OnGridMoving fires over many frames, so only its first call is recorded; the expected
        // list then checks order as well as count.
        pc.OnGridMoving += d => { if (!events.Contains("moving")) events.Add("moving"); };
        pc.OnGridMoveEnd += d => events.Add("end " + d);
        Tap(KeyCode.RightArrow);
        UnityHost.Step(5);
        // Five frames in, the walker must be part way across the 10 pixel cell. After 15 frames it
        // must sit exactly on the next cell facing east, with direction 1 reported at start and
        // end.
        Assert.InRange(pc.transform.position.x, 1f, 9f);
        UnityHost.Step(10);
        Assert.Equal(new Vector3(10, 0, 0), pc.transform.position);
        Assert.Equal(PlatformController.FACING_EAST, pc.FACING_DIR);
        Assert.Equal(new[] { "start 1", "moving", "end 1" }, events);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void Turns_without_moving_against_a_wall_or_while_looking(bool wall, bool look)
    {
        // The wall fills the cell directly above the walker. Either it blocks the move, or
        // LeftShift is held so the press only turns; with look false the Hold just releases a key
        // never pressed.
        if (wall)
            Entity("Wall", "level", 0, 10, 10, 10);
        PlatformController pc = TopDown();
        Hold(KeyCode.LeftShift, look);
        Tap(KeyCode.UpArrow);
        UnityHost.Step(15);
        // Either way the press must turn the walker north while it stays at the origin.
        Assert.Equal(PlatformController.FACING_NORTH, pc.FACING_DIR);
        Assert.Equal(Vector3.zero, pc.transform.position);
    }

    [Fact]
    public void Random_move_takes_one_cell_either_way_and_waits_for_it_to_end()
    {
        PlatformController pc = TopDown();
        bool backwards = false;
        for (int i = 0; i < 8; i++)
        {
            Vector3 start = pc.transform.position;
            // The second call comes while the first move has just begun and must be ignored: every
            // round moves exactly one 10 pixel cell, never two and never diagonally.
            pc.MoveRandomDir();
            pc.MoveRandomDir();
            UnityHost.Step(15);
            Vector3 step = pc.transform.position - start;
            Assert.Equal(10f, Mathf.Abs(step.x) + Mathf.Abs(step.y));
            // At least one of the eight moves must go toward negative x or y, so the choice is not
            // fixed to positive directions.
            backwards |= step.x < 0 || step.y < 0;
        }
        Assert.True(backwards);
    }

    /// <summary>
    /// Steps before each sample, so path[0] is the position one frame after the call.
    /// </summary>
    private static Vector3[] Record(Component c, int frames)
    {
        Vector3[] path = new Vector3[frames];
        for (int i = 0; i < frames; i++)
        {
            UnityHost.Step();
            path[i] = c.transform.position;
        }
        return path;
    }

    [Fact]
    public void Restored_snapshot_replays_the_motion_exactly()
    {
        PlatformController pc = Standing();
        Hold(KeyCode.RightArrow);
        Hold(KeyCode.Z);
        UnityHost.Step(7);
        PlatformControllerState state = new PlatformControllerState(Time.time);
        // The snapshot is taken mid-jump after 7 frames of running and jumping, with the current
        // Time.time passed to the state.
        pc.SaveState(state);
        Vector3[] first = Record(pc, 30);
        // Restoring must rewind the controller so that, with the same keys still held, the next 30
        // frames match the first recording exactly.
        pc.RestoreState(state);
        Vector3[] again = Record(pc, 30);
        Assert.Equal(first, again);
        // The recorded motion must actually move, or two equal recordings would prove nothing.
        Assert.NotEqual(first[0], first[29]);
    }

    /// <summary>
    /// Builds the classic movement component on a 16 by 32 player over the standard floor, with
    /// gravity on and vertical input off. setup runs before activation, so fields like
    /// useDoubleJump are in place when it starts.
    /// </summary>
    private static DPPlayerMovement Classic(float y, Action<DPPlayerMovement> setup = null)
    {
        Entity("Floor", "level", -600, 0, 1200, 16);
        GameObject go = Inactive("Classic");
        go.transform.position = new Vector3(0, y, 0);
        Add<DPEntity>(go, d => { d._type = "player"; d.SetHitbox(16, 32); });
        DPPlayerMovement m = Add<DPPlayerMovement>(go, p => { p.useGravity = true; p.useYMovement = false; });
        if (setup != null)
            setup(m);
        go.SetActive(true);
        UnityHost.Step(2);
        return m;
    }

    [Fact]
    public void Classic_movement_walks_jumps_and_dashes_with_keycodes()
    {
        DPPlayerMovement m = Classic(16);
        Hold(KeyCode.RightArrow);
        UnityHost.Step(30);
        Hold(KeyCode.RightArrow, false);
        float x = m.transform.position.x;
        // Thirty frames of walking right must cover 20 to 40 pixels and face east.
        Assert.InRange(x, 20f, 40f);
        Assert.Equal(DPPlayerMovement.FACING_EAST, m.FacingDirection);

        // The classic component jumps on Space; a one-frame tap must peak between 45 and 60 and
        // land at exactly 16.
        float top = Peak(m, 40, 1, KeyCode.Space);
        Assert.InRange(top, 45f, 60f);
        Assert.True(m.OnGround);
        Assert.Equal(16f, Y(m));

        // LeftShift must set OnDash right after the tap, and the dash must carry the player more
        // than 20 pixels past where the walk ended within 10 frames.
        Tap(KeyCode.LeftShift);
        Assert.True(m.OnDash);
        UnityHost.Step(10);
        Assert.True(m.transform.position.x - x > 20f);
    }

    [Fact]
    public void Double_tap_dashes_with_two_frames_per_physics_step()
    {
        DPPlayerMovement m = Classic(16);
        DoubleTapAt120(KeyCode.RightArrow);
        // The second argument steps with a delta time of 1/120 second, and the dash must already
        // be active after that one short step.
        UnityHost.Step(1, 1f / 120f);
        Assert.True(m.OnDash);
    }

    [Theory]
    [InlineData(100f)]
    [InlineData(16f)]
    public void DPPlayerMovement_one_way_platform_holds_from_above_and_lets_through_from_below(float startY)
    {
        // Same ledge as the PlatformController case, top at 58; here jump is held for 10 of 90
        // frames and the player must end on the ledge from either start.
        Entity("Ledge", "OneWayPlatform", -50, 50, 100, 8);
        DPPlayerMovement m = Classic(startY);
        Peak(m, 90, 10, KeyCode.Space);
        Assert.Equal(58f, Y(m));
        Assert.True(m.OnGround);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Second_jump_in_the_air_only_with_double_jump(bool doubleJump)
    {
        // The first jump is tapped on the ground; a tapped jump 12 frames later in the air must
        // lift the peak above 60 only when useDoubleJump is set.
        DPPlayerMovement m = Classic(16, p => p.useDoubleJump = doubleJump);
        Tap(KeyCode.Space);
        UnityHost.Step(12);
        float top = Peak(m, 40, 1, KeyCode.Space);
        Assert.Equal(doubleJump, top > 60f);
    }

    [Fact]
    public void Wall_jump_pushes_away_from_a_touching_wall()
    {
        // The wall starts at x 16, right beside the spawn point.
        Entity("Wall", "level", 16, 16, 16, 300);
        DPPlayerMovement m = Classic(16);
        Tap(KeyCode.Space);
        Hold(KeyCode.RightArrow);
        // Three frames after jumping toward the wall the player must be wall sliding but not yet
        // wall jumping.
        UnityHost.Step(3);
        Assert.False(m.OnWallJump);
        Assert.True(m.OnWallSlide);
        // A second jump while sliding must start a wall jump at once, and with right released it
        // must throw the player past x -20 within 8 frames.
        Tap(KeyCode.Space);
        Assert.True(m.OnWallJump);
        Hold(KeyCode.RightArrow, false);
        UnityHost.Step(8);
        Assert.True(m.transform.position.x < -20f);
    }

    [Fact]
    public void Stairs_are_climbed_without_gravity()
    {
        Entity("Ladder", "Stair", 0, 16, 16, 200);
        DPPlayerMovement m = Classic(16);
        // Forty frames of holding up must climb into the 30 to 60 range; after 2 settling frames,
        // 20 more must leave y unchanged while OnStair is set.
        Hold(KeyCode.UpArrow);
        UnityHost.Step(40);
        Hold(KeyCode.UpArrow, false);
        UnityHost.Step(2);
        float y = Y(m);
        UnityHost.Step(20);
        Assert.True(m.OnStair);
        Assert.InRange(y, 30f, 60f);
        Assert.Equal(y, Y(m));
    }

    /// <summary>
    /// The grid walker is created alone with no entity or floor; only allowDiagonals is set before
    /// it activates.
    /// </summary>
    private static PlayerGridMovement Stepper(bool diagonals = false)
    {
        GameObject go = Inactive("Stepper");
        PlayerGridMovement g = Add<PlayerGridMovement>(go, p => p.allowDiagonals = diagonals);
        go.SetActive(true);
        return g;
    }

    [Fact]
    public void One_press_steps_one_cell_over_moveSpeed()
    {
        PlayerGridMovement g = Stepper();
        // One press must move a single 10 pixel cell: between 3 and 7 after 9 frames and exactly
        // 10 after 21.
        Tap(KeyCode.RightArrow);
        UnityHost.Step(9);
        Assert.InRange(g.transform.position.x, 3f, 7f);
        UnityHost.Step(12);
        Assert.Equal(new Vector3(10, 0, 0), g.transform.position);
    }

    [Theory]
    [InlineData(false, 0f)]
    [InlineData(true, 10f)]
    public void Diagonal_steps_only_when_allowed(bool diagonals, float expectedX)
    {
        PlayerGridMovement g = Stepper(diagonals);
        // Right is held only around the up tap. With diagonals the combined press must step to
        // (10, 10); without, only the vertical move happens.
        Hold(KeyCode.RightArrow);
        Tap(KeyCode.UpArrow);
        Hold(KeyCode.RightArrow, false);
        UnityHost.Step(40);
        Assert.Equal(new Vector3(expectedX, 10, 0), g.transform.position);
    }

    [Theory]
    [InlineData("TravaControle", "DestravaControle")]
    [InlineData("FreezePlayer", "UnfreezePlayer")]
    public void Lock_messages_let_the_current_step_finish_then_hold(string lockMessage, string unlockMessage)
    {
        PlayerGridMovement g = Stepper();
        Tap(KeyCode.RightArrow);
        UnityHost.Step(5);
        // Locking five frames into a step must not cut it short: the step still reaches x 10, and
        // a new press during the lock is ignored.
        BaseBehavior.MySendMessage(lockMessage, null, null);
        UnityHost.Step(20);
        Tap(KeyCode.RightArrow);
        UnityHost.Step(25);
        Assert.Equal(new Vector3(10, 0, 0), g.transform.position);

        // After unlocking, a fresh press must step again to x 20.
        BaseBehavior.MySendMessage(unlockMessage, null, null);
        Tap(KeyCode.RightArrow);
        UnityHost.Step(25);
        Assert.Equal(new Vector3(20, 0, 0), g.transform.position);
    }

    private static PlatformController Croucher(float y, Action<Crouch> setup = null)
    {
        Entity("Floor", "level", -600, 0, 1200, 16);
        // Player is called with false and SetActive comes only after Crouch is added, so the
        // Crouch setup runs before activation.
        PlatformController pc = Player(0, y, null, false);
        Add<Crouch>(pc.gameObject, setup);
        pc.gameObject.SetActive(true);
        UnityHost.Step(2);
        return pc;
    }

    [Fact]
    public void Holding_down_on_the_ground_crouches_and_shrinks_the_hitbox()
    {
        PlatformController pc = Croucher(16);
        List<string> events = new List<string>();
        pc.OnCrouch += () => events.Add("crouch");
        pc.OnUnCrouch += () => events.Add("stand");
        DPEntity body = pc.GetComponent<DPEntity>();
        // Holding down for 3 frames must crouch and cut body height from 32 to 22; releasing must
        // restore 32 within 2 frames, with one crouch then one stand event.
        Hold(KeyCode.DownArrow);
        UnityHost.Step(3);
        Assert.True(pc.Crouched);
        Assert.Equal(22, body.height);
        Hold(KeyCode.DownArrow, false);
        UnityHost.Step(2);
        Assert.False(pc.Crouched);
        Assert.Equal(32, body.height);
        Assert.Equal(new[] { "crouch", "stand" }, events);
    }

    [Theory]
    [InlineData("in the air")]
    [InlineData("frozen")]
    [InlineData("above the threshold")]
    public void No_crouch_in_the_air_while_frozen_or_above_the_threshold(string why)
    {
        // Each case blocks the crouch differently: spawning at 300 keeps the player airborne,
        // FreezePlayer locks input, and a threshold of 1 instead of 0.5 must reject a full
        // keyboard down press. Height must stay 32.
        PlatformController pc = Croucher(why == "in the air" ? 300 : 16, c => c.CrouchedInputThreshold = why == "above the threshold" ? 1f : 0.5f);
        if (why == "frozen")
            BaseBehavior.MySendMessage("FreezePlayer", null, null);
        Hold(KeyCode.DownArrow);
        UnityHost.Step(3);
        Assert.False(pc.Crouched);
        Assert.Equal(32, pc.GetComponent<DPEntity>().height);
    }

    /// <summary>
    /// Receives AddCamInfluence by name through BaseBehavior's listener registration and records
    /// each angle, so the method can stay private.
    /// </summary>
    private class CamInfluenceProbe : MonoBehaviour
    {
        public List<float> angles = new List<float>();

        void AddCamInfluence(float angle)
        {
            angles.Add(angle);
        }
    }

    /// <summary>
    /// Builds the arm as a child of the player at local (-9, 55), with arcoArma and arcoSprite
    /// children at its origin, all created before ArcoRotate is added and the arm activated.
    /// </summary>
    internal static ArcoRotate Arm(PlatformController pc)
    {
        GameObject arm = Inactive("arco", pc.transform);
        arm.transform.localPosition = new Vector3(-9, 55, 0);
        foreach (string part in new[] { "arcoArma", "arcoSprite" })
        {
            GameObject go = Inactive(part, arm.transform);
            go.transform.localPosition = Vector3.zero;
            go.SetActive(true);
        }
        ArcoRotate ar = Add<ArcoRotate>(arm);
        arm.SetActive(true);
        return ar;
    }

    [Fact]
    public void Arm_follows_the_mouse_then_the_aim_stick()
    {
        // The camera is tagged MainCamera and placed at y 71, so mouse positions map to world
        // points through it.
        GameObject cam = Inactive("Main Camera");
        cam.tag = "MainCamera";
        Add<Camera>(cam, c => c.orthographicSize = 90);
        cam.transform.position = new Vector3(0, 71, -10);
        cam.SetActive(true);
        GameObject listener = new GameObject("Listener");
        CamInfluenceProbe probe = Add<CamInfluenceProbe>(listener);
        BaseBehavior.AddListener(listener, "AddCamInfluence");
        PlatformController pc = Standing();
        ArcoRotate ar = Arm(pc);

        // This mouse position must aim the arm at 45 degrees with direction 1, and mouse aiming
        // must send no AddCamInfluence message.
        Input.SetMousePosition(new Vector3(804, 560, 0));
        UnityHost.Step();
        Assert.Equal(45f, ar.currentAngle, 3);
        Assert.Equal(1, ar.CurrentDir);
        Assert.Empty(probe.angles);

        // Once the aim stick is used it takes over: up-left must give 135 degrees, flip the
        // direction to -1, send 135 to the listener and rotate the arm transform to match.
        cInput.SetAimStick(-1, 1);
        UnityHost.Step();
        Assert.Equal(135f, ar.currentAngle, 3);
        Assert.Equal(-1, ar.CurrentDir);
        Assert.Equal(135f, probe.angles[0], 3);
        Assert.Equal(Quaternion.Euler(0, 0, 135f), ar.transform.rotation);
    }

    [Theory]
    [InlineData(PlatformController.FACING_EAST, false, -1f, 0.1f, 160f)]
    [InlineData(PlatformController.FACING_EAST, true, 1f, -1f, -10f)]
    [InlineData(PlatformController.FACING_EAST, true, -1f, -1f, 160f)]
    [InlineData(PlatformController.FACING_WEST, false, 1f, 0.1f, -160f)]
    [InlineData(PlatformController.FACING_WEST, true, -1f, -1f, 10f)]
    public void Angle_is_clamped_by_facing_and_crouch(int facing, bool crouched, float stickX, float stickY, float expected)
    {
        // Facing and crouch are set directly, not through input. Facing east, a near-horizontal
        // left aim is capped at 160; crouched, down-right stops at -10 and down-left at 160;
        // facing west the limits mirror to -160 and 10.
        PlatformController pc = Standing();
        ArcoRotate ar = Arm(pc);
        pc.FACING_DIR = facing;
        pc.Crouched = crouched;
        cInput.SetAimStick(stickX, stickY);
        UnityHost.Step();
        Assert.Equal(expected, ar.currentAngle, 3);
        // The arm's local x must mirror with facing as -9 times FACING_DIR, and its y must drop
        // from 55 to 33 while crouched.
        Assert.Equal(new Vector3(-9 * facing, crouched ? 33 : 55, 0), ar.transform.localPosition);
    }
}
