/*
 * Builds an armed player on a floor and drives ShootArrowPress, ShootLaser, WeaponSelector and
 * ArrowMovement by simulated key presses and frame steps. WeaponConfig objects made by Weapon
 * share prefabs built on the fly, and the checks read the ammunition counts and shot events and
 * inspect arrows under "ArrowContainer". Laser checks count the engine's "laser" entities and look
 * for the end cap and emitting sparks by their clone names. The constructor points the aim stick
 * to the right and starts the engine before each test, so every shot heads along +x unless a test
 * changes the aim.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WeaponTests : SceneTest
{
    public WeaponTests()
    {
        cInput.SetAimStick(1, 0);
        Engine();
    }

    private class ShakeProbe : MonoBehaviour
    {
        /// <summary>
        /// Each entry is copied on receipt, so the recorded values stay fixed even if the sender's
        /// array is changed later.
        /// </summary>
        public List<float[]> shakes = new List<float[]>();

        void DoShakeCamera(float[] value)
        {
            shakes.Add((float[])value.Clone());
        }
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject c = UnityHost.CreatePrefab(name);
        c.transform.parent = parent.transform;
        return c;
    }

    private static GameObject ArrowPrefab(string name)
    {
        GameObject p = UnityHost.CreatePrefab(name);
        // The arrow prefab has a 2x2 hitbox, movement, a sprite/spr Animator (its "state" is read
        // after impacts) and three particle children.
        Add<DPEntity>(p, d => d.SetHitbox(2, 2));
        p.AddComponent<ArrowMovement>();
        Child("spr", Child("sprite", p)).AddComponent<Animator>();
        foreach (string n in new[] { "particulaAtira", "particulaTravel", "particulaHit" })
            Child(n, p).AddComponent<ParticleSystem>();
        return p;
    }

    private static WeaponConfig Weapon(string name, WeaponType mode, int magazine, int reserve)
    {
        // Zero spread, gravity and recoil keep arrow paths straight and the player still, so only
        // the values a test changes affect the results. BulletsMax 20 is the cap shown in the
        // HUD's Total.
        return new WeaponConfig
        {
            name = name, ShootMode = mode, ArrowSpeed = 600, SpreadDegs = 0, Gravity = 0, WeaponKickCorpo = 0,
            ArrowPrefab = ArrowPrefab("Arrow"), ChargedArrowPrefab = ArrowPrefab("Charged"),
            ammunition = new AmunitionConfig { MaxCapacity = magazine, CurrentCapacity = magazine, BulletsTotal = reserve, BulletsMax = 20 }
        };
    }

    private static GameObject Piece(string name)
    {
        GameObject p = UnityHost.CreatePrefab(name);
        Add<DPEntity>(p, d => d.SetHitbox(1, 1));
        Child("sprite", p).AddComponent<SpriteRenderer>();
        return p;
    }

    private static PlatformController Gunner(Action<GameObject> arm)
    {
        Entity("Floor", "level", -600, 0, 1200, 16);
        // The player is created inactive so Arm and the weapon callback can add components first.
        // Two frames then let it settle on the floor.
        PlatformController pc = Player(0, 16, null, false);
        PlayerTests.Arm(pc);
        arm(pc.gameObject);
        pc.gameObject.SetActive(true);
        UnityHost.Step(2);
        return pc;
    }

    private static ShootArrowPress Archer(params WeaponConfig[] weapons)
    {
        return Gunner(go => Add<ShootArrowPress>(go, a => a.Arrows = weapons)).GetComponent<ShootArrowPress>();
    }

    private static ShootLaser AddLaser(GameObject go, bool on)
    {
        GameObject sparks = UnityHost.CreatePrefab("Sparks");
        sparks.AddComponent<ParticleSystem>();
        return Add<ShootLaser>(go, l =>
        {
            l.LaserPrefab = Piece("Piece");
            l.LaserStartPrefab = Piece("Start");
            l.LaserEndPrefab = Piece("End");
            l.LaserParticlePrefab = sparks;
            l.UseLaser = on;
        });
    }

    private static List<Transform> Arrows()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in GameObject.Find("ArrowContainer").transform)
            list.Add(t);
        return list;
    }

    private static float SpriteAngle(Transform arrow)
    {
        float z = arrow.Find("sprite").localEulerAngles.z;
        return z > 180f ? z - 360f : z;
    }

    [Fact]
    public void Auto_weapon_fires_at_its_rate_empties_the_magazine_and_reloads()
    {
        GameObject listener = new GameObject("Listener");
        ShakeProbe probe = Add<ShakeProbe>(listener);
        BaseBehavior.AddListener(listener, "DoShakeCamera");
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, 3, 5);
        bow.WeaponCameraShake = 2;
        ShootArrowPress s = Archer(bow);
        int shots = 0, reloads = 0;
        s.onShoot += c => shots++;
        s.onReloadEnded += c => reloads++;

        Hold(KeyCode.X);
        UnityHost.Step();
        Transform arrow = Arrows()[0];
        // The first arrow appears at the arm, (41,71), with a level sprite. It then moves 600/60 =
        // 10 units per frame.
        Assert.Equal(new Vector3(41, 71, 0), arrow.position);
        Assert.Equal(0f, SpriteAngle(arrow), 3);
        Assert.Equal("playerArrow", arrow.GetComponent<DPEntity>().type);
        UnityHost.Step();
        Assert.Equal(51f, arrow.position.x);
        // The shake sent for this shot is {0, 2, 0.2}: the 0-degree aim direction,
        // WeaponCameraShake as the magnitude, and 0.2 as the third value.
        Assert.Equal(new[] { 0f, 2f, 0.2f }, probe.shakes[0]);

        UnityHost.Step(28);
        Hold(KeyCode.X, false);
        // Holding for 30 frames empties the 3-round magazine. Then 65 frames complete one reload,
        // which moves 3 rounds from the reserve of 5, leaving 2.
        Assert.Equal(3, shots);
        Assert.Equal(0, bow.ammunition.CurrentCapacity);
        UnityHost.Step(65);
        Assert.Equal(1, reloads);
        Assert.Equal(3, bow.ammunition.CurrentCapacity);
        Assert.Equal(2, bow.ammunition.BulletsTotal);
    }

    [Fact]
    public void Fire_rate_keeps_the_leftover_time()
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, 0, 0);
        // A magazine and reserve of 0 give unlimited ammunition, so only the fire rate limits
        // shots.
        bow.SecondsPerArrow = 0.04f;
        ShootArrowPress s = Archer(bow);
        int shots = 0;
        s.onShoot += c => shots++;
        Hold(KeyCode.X);
        UnityHost.Step(60);
        // One second at 0.04 s per arrow allows 25 shots. Each 1/60 frame adds 0.0167 s, so if the
        // carried-over time were dropped, a shot would need three frames (0.05 s) and only 20
        // would fire.
        Assert.Equal(25, shots);
    }

    [Theory]
    [InlineData("partial magazine", 0, 3)]
    [InlineData("empty reserve", 1, 1)]
    [InlineData("already reloading", 1, 3)]
    [InlineData("unlimited", 1, 0)]
    public void Reload_is_refused_without_reserve_while_reloading_or_when_unlimited(string situation, int expectedFails, int expectedMagazine)
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, situation == "unlimited" ? 0 : 3, situation == "empty reserve" ? 0 : 5);
        bow.ammunition.CurrentCapacity = situation == "unlimited" ? 0 : 1;
        ShootArrowPress s = Archer(bow);
        int fails = 0;
        s.onReloadFail += c => fails++;
        s.Reload();
        if (situation == "already reloading")
        {
            UnityHost.Step();
            s.Reload();
        }
        UnityHost.Step(70);
        Assert.Equal(expectedFails, fails);
        Assert.Equal(expectedMagazine, bow.ammunition.CurrentCapacity);
    }

    [Theory]
    [InlineData(15, 1, 0, 0)]
    [InlineData(40, 0, 1, 0)]
    [InlineData(90, 0, 1, 1)]
    public void Charge_shot_fails_when_too_short_and_charges_past_PercToCharge(int holdFrames, int expectedFails, int expectedShots, int expectedCharged)
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.BURST_MODE, 3, 5);
        bow.MinChargeTime = 0.5f;
        ShootArrowPress s = Archer(bow);
        int fails = 0, shots = 0, charged = 0;
        s.onShootFail += c => fails++;
        s.onShoot += c => shots++;
        s.onShootCharged += c => charged++;
        Hold(KeyCode.X);
        UnityHost.Step(holdFrames);
        Hold(KeyCode.X, false);
        UnityHost.Step();
        Assert.Equal(new[] { expectedFails, expectedShots, expectedCharged }, new[] { fails, shots, charged });
        Assert.Equal(3 - expectedShots, bow.ammunition.CurrentCapacity);
        if (expectedShots > 0)
            Assert.Equal(expectedCharged > 0 ? "Charged(Clone)" : "Arrow(Clone)", Arrows()[0].name);
    }

    [Fact]
    public void Auto_shots_stay_uncharged_however_long_the_game_has_run()
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, 3, 5);
        // With no charged prefab, any charged shot would have nothing to spawn. The 70 frames of
        // waiting come before the trigger is pressed, so only game time has passed, not hold time.
        bow.ChargedArrowPrefab = null;
        ShootArrowPress s = Archer(bow);
        int charged = 0;
        s.onShootCharged += c => charged++;
        UnityHost.Step(70);
        Hold(KeyCode.X);
        UnityHost.Step();
        Assert.Equal(0, charged);
        Assert.Equal("Arrow(Clone)", Arrows()[0].name);
    }

    [Fact]
    public void Spread_centres_NumArrows_on_the_aim_and_recoil_pushes_back()
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, 3, 5);
        bow.NumArrows = 3;
        bow.AngleBetween = 10;
        bow.WeaponKickCorpo = 1;
        ShootArrowPress s = Archer(bow);
        PlatformController pc = s.GetComponent<PlatformController>();
        Tap(KeyCode.X);
        List<float> angles = Arrows().ConvertAll(SpriteAngle);
        // Three arrows 10 degrees apart are centred on the 0-degree aim, at -10, 0 and 10.
        Assert.Equal(new[] { -10f, 0f, 10f }, angles.ConvertAll(a => Mathf.Round(a)));
        // Each arrow kicks the player back by 1 along its own direction. The x parts add up to 1 +
        // 2*cos(10°), which is about 2.97 to the left.
        Assert.Equal(-1f - 2f * Mathf.Cos(10f * Mathf.Deg2Rad), pc.Velocity.x, 3);
        // A spread shot takes one round, however many arrows it fires.
        Assert.Equal(2, bow.ammunition.CurrentCapacity);
    }

    [Fact]
    public void Collected_ammo_adds_a_clip_to_every_weapon_of_that_type()
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, 10, 15);
        WeaponConfig sling = Weapon("Sling", WeaponType.AUTO_MODE, 3, 5);
        ShootArrowPress s = Archer(bow, sling);
        s.CollectAmmo(bow.ammunition.type);
        // Each weapon gains one full magazine into its reserve. The bow reaches 15+10 = 25, capped
        // at BulletsMax 20. The sling reaches 5+3 = 8.
        Assert.Equal(20, bow.ammunition.BulletsTotal);
        Assert.Equal(8, sling.ammunition.BulletsTotal);
    }

    private static ArrowMovement Flying(float gravity, float ttl, float damageTime)
    {
        GameObject prefab = ArrowPrefab("Arrow");
        // A pool of one arrow is created so that Spawn can hand out an instance and the arrow can
        // later return to it.
        prefab.CreatePool(1);
        ArrowMovement a = prefab.Spawn(new Vector3(0, 100, 0)).GetComponent<ArrowMovement>();
        // The arrow starts at angle 0 and speed 600, with the given gravity, a lifetime of ttl
        // seconds, and harm lasting damageTime seconds.
        a.Reset(0, 600, Vector2.zero, gravity, ttl, damageTime);
        return a;
    }

    [Fact]
    public void Arrow_falls_under_gravity_stops_harming_then_returns_to_the_pool()
    {
        ArrowMovement a = Flying(600, 1, 0.5f);
        int gone = 0;
        a.onDestroy += () => gone++;
        DPEntity body = a.GetComponent<DPEntity>();
        UnityHost.Step(20);
        // After a third of a second, x is about 600/3 = 200. Gravity has pulled y below its start
        // of 100 and tilted the angle downward.
        Assert.InRange(a.transform.position.x, 195f, 205f);
        Assert.InRange(a.transform.position.y, 60f, 95f);
        Assert.True(a.angle < -10f);
        Assert.Equal("playerArrow", body.type);
        UnityHost.Step(15);
        // Past damageTime (0.5 s), the type is cleared, so the arrow no longer harms anything but
        // stays visible. Past ttl (1 s), it is deactivated back into the pool, and onDestroy fires
        // once.
        Assert.Equal(string.Empty, body.type);
        Assert.True(a.gameObject.activeSelf);
        UnityHost.Step(30);
        Assert.False(a.gameObject.activeSelf);
        Assert.Equal(1, gone);
    }

    [Theory]
    [InlineData("level")]
    [InlineData("enemy")]
    [InlineData("enemy and level")]
    public void Arrow_stops_on_a_wall_or_an_enemy_and_the_enemy_is_told(string blockers)
    {
        DPEntity wall = blockers.Contains("level") ? Entity("Wall", "level", 50, 0, 10, 200) : null;
        DPEntity enemy = blockers.Contains("enemy") ? Entity("Enemy", "enemy", 50, 0, 10, 200) : null;
        DPEntity hitBy = null;
        if (enemy != null)
            enemy.onCollide += other => hitBy = other;
        ArrowMovement a = Flying(0, 5, 5);
        int walls = 0;
        a.onHitLevel += () => walls++;
        UnityHost.Step(20);
        // The blocker's left face is at x 50, and the arrow rests against it at 49.
        Assert.Equal(new Vector3(49, 100, 0), a.transform.position);
        // An enemy receives onCollide with the arrow's entity. A wall hit is counted only when no
        // enemy was struck, and only a wall clears the arrow's type. Every impact sets the sprite
        // animator's state to 1.
        Assert.Equal(enemy != null ? a.GetComponent<DPEntity>() : null, hitBy);
        Assert.Equal(enemy != null ? 0 : 1, walls);
        Assert.Equal(enemy != null ? "playerArrow" : string.Empty, a.GetComponent<DPEntity>().type);
        Assert.Equal(1, a.transform.Find("sprite/spr").GetComponent<Animator>().GetInteger("state"));
    }

    private static string Hud()
    {
        return string.Join("|", UnityHost.GuiText);
    }

    /// <summary>
    /// Adds the arrow weapons, a laser that starts off and a WeaponSelector, so keys can switch
    /// among all of them.
    /// </summary>
    private static PlatformController Selector(params WeaponConfig[] weapons)
    {
        return Gunner(go =>
        {
            Add<ShootArrowPress>(go, a => a.Arrows = weapons);
            AddLaser(go, false);
            go.AddComponent<WeaponSelector>();
        });
    }

    [Fact]
    public void Keys_switch_weapons_and_laser_and_the_hud_follows()
    {
        PlatformController pc = Selector(Weapon("Bow", WeaponType.AUTO_MODE, 3, 5), Weapon("Crossbow", WeaponType.BURST_MODE, 0, 0));
        ShootArrowPress s = pc.GetComponent<ShootArrowPress>();
        ShootLaser laser = pc.GetComponent<ShootLaser>();
        // Each HUD field is a label and value on its own line; Balas shows magazine/capacity and
        // Total shows reserve/BulletsMax.
        Assert.StartsWith("Arma:Bow\nTipo:AUTO_MODE\nBalas:3/3\nTotal:5/20\n", Hud());
        // E moves to the next weapon and Q to the previous one. F turns the laser on and arrows
        // off, and E from the laser goes back to arrow weapon 0.
        Tap(KeyCode.E);
        Assert.Equal(1, s.CurrentArrowType);
        Assert.StartsWith("Arma:Crossbow\nTipo:BURST_MODE\nMunic", Hud());
        Tap(KeyCode.Q);
        Assert.Equal(0, s.CurrentArrowType);

        Tap(KeyCode.F);
        Assert.True(laser.UseLaser);
        Assert.False(s.UseArrow);
        Assert.Equal("Arma: Laser\n", Hud());
        Tap(KeyCode.E);
        Assert.False(laser.UseLaser);
        Assert.True(s.UseArrow);
        Assert.Equal(0, s.CurrentArrowType);

        Tap(KeyCode.R);
        Assert.Contains("Reloading...", Hud());
        // During a reload, the arm piece arco/arcoArma is shifted to local x 1.
        Assert.Equal(new Vector3(1, 0, 0), pc.transform.Find("arco/arcoArma").localPosition);
    }

    [Theory]
    [InlineData(10, false, "Charging...!")]
    [InlineData(40, false, "Charged!")]
    [InlineData(10, true, "Not charged!")]
    public void Charge_messages_show_in_the_hud(int holdFrames, bool release, string expected)
    {
        WeaponConfig crossbow = Weapon("Crossbow", WeaponType.BURST_MODE, 3, 5);
        crossbow.MinChargeTime = 0.5f;
        Selector(crossbow);
        Hold(KeyCode.X);
        UnityHost.Step(holdFrames);
        Hold(KeyCode.X, !release);
        UnityHost.Step();
        Assert.EndsWith(" " + expected, Hud());
    }

    [Fact]
    public void Reload_is_ignored_with_the_laser_and_a_weapon_change_ends_the_reload_pose()
    {
        WeaponConfig bow = Weapon("Bow", WeaponType.AUTO_MODE, 3, 5);
        bow.ammunition.CurrentCapacity = 1;
        PlatformController pc = Selector(bow, Weapon("Crossbow", WeaponType.AUTO_MODE, 3, 5));
        Transform bowArm = pc.transform.Find("arco/arcoArma");
        Tap(KeyCode.F);
        // With the laser active, R starts no reload; the arm stays at x 0 and the magazine is
        // still 1 after 70 frames.
        Tap(KeyCode.R);
        Assert.Equal(0f, bowArm.localPosition.x);
        Tap(KeyCode.E);
        UnityHost.Step(70);
        Assert.Equal(1, bow.ammunition.CurrentCapacity);

        Tap(KeyCode.R);
        Assert.Equal(1f, bowArm.localPosition.x);
        // Changing weapons mid-reload puts the arm back and clears "Reloading" from the HUD.
        Tap(KeyCode.E);
        Assert.Equal(0f, bowArm.localPosition.x);
        Assert.DoesNotContain("Reloading", Hud());
    }

    private static DPEntity EndCap()
    {
        return GameObject.Find("End(Clone)").GetComponent<DPEntity>();
    }

    /// <summary>
    /// Reports the position of the first Sparks clone that is emitting. at stays zero when none is
    /// found.
    /// </summary>
    private static bool Sparks(out Vector3 at)
    {
        at = Vector3.zero;
        foreach (ParticleSystem p in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
        {
            if (p.name == "Sparks(Clone)" && p.enableEmission)
            {
                at = p.transform.position;
                return true;
            }
        }
        return false;
    }

    private static ShootLaser Laser()
    {
        return Gunner(go => AddLaser(go, true)).GetComponent<ShootLaser>();
    }

    [Fact]
    public void Beam_runs_from_the_arm_to_a_level_wall_with_sparks_and_an_end_cap()
    {
        Entity("Wall", "level", 200, 0, 16, 300);
        ShootLaser laser = Laser();
        Vector3 at;
        Hold(KeyCode.X);
        UnityHost.Step();
        // The beam from the arm to the wall at x 200 is made of 15 laser pieces. The sparks and
        // end cap sit at x 199, arm height 71.
        Assert.Equal(15u, DPEngine.TypeCount("laser"));
        Assert.True(Sparks(out at));
        Assert.Equal(new Vector3(199, 71, 0), at);
        Assert.Equal(new Vector3(199, 71, 0), EndCap().transform.position);
        Assert.True(EndCap().GetComponentInChildren<SpriteRenderer>().enabled);

        Hold(KeyCode.X, false);
        UnityHost.Step();
        // After release, no laser pieces remain, the sparks stop and the end cap is hidden but
        // still exists.
        Assert.Equal(0u, DPEngine.TypeCount("laser"));
        Assert.False(Sparks(out at));
        Assert.False(EndCap().GetComponentInChildren<SpriteRenderer>().enabled);
    }

    [Fact]
    public void Beam_reflects_on_reflect_and_stops_on_level()
    {
        Entity("Mirror", "reflect", 200, 0, 16, 300);
        Entity("Wall", "level", -100, 0, 16, 300);
        Laser();
        Hold(KeyCode.X);
        UnityHost.Step();
        Vector3 at;
        Assert.True(Sparks(out at));
        // The beam bounces off the reflect entity at 200 and stops at -84, the right face of the
        // wall at -100 with width 16. The longer path needs more than 35 pieces.
        Assert.Equal(new Vector3(-84, 71, 0), at);
        Assert.Equal(new Vector3(-84, 71, 0), EndCap().transform.position);
        Assert.True(DPEngine.TypeCount("laser") > 35u);
    }

    [Fact]
    public void Beam_into_open_air_throws_no_sparks()
    {
        // Aiming diagonally up-right leaves the beam nothing to hit. Pieces are still drawn, but
        // no sparks appear.
        cInput.SetAimStick(1, 1);
        Laser();
        Hold(KeyCode.X);
        UnityHost.Step();
        Vector3 at;
        Assert.True(DPEngine.TypeCount("laser") > 0u);
        Assert.False(Sparks(out at));
    }

    [Theory]
    [InlineData("released")]
    [InlineData("disabled")]
    [InlineData("frozen")]
    [InlineData("muzzle in a wall")]
    public void Beam_is_hidden_when_released_disabled_or_blocked_at_the_muzzle(string why)
    {
        Laser();
        Hold(KeyCode.X);
        UnityHost.Step();
        Assert.True(DPEngine.TypeCount("laser") > 0u);
        if (why == "released")
            Hold(KeyCode.X, false);
        if (why == "disabled")
            BaseBehavior.MySendMessage("DisableLaser", null, null);
        if (why == "frozen")
            BaseBehavior.MySendMessage("FreezePlayer", null, null);
        if (why == "muzzle in a wall")
            Entity("Block", "level", 30, 60, 40, 40);
        UnityHost.Step();
        Assert.Equal(0u, DPEngine.TypeCount("laser"));
        Assert.False(EndCap().GetComponentInChildren<SpriteRenderer>().enabled);
    }
}
