/*
 * Drives the main menu (menu) and PauseMenu with simulated key taps and frame steps, then checks
 * item tints, clips played per sound set, scene loads, time scale and pause events. Each test
 * builds its scene from the shared helpers. Sounds registers the two sets the menus play,
 * WithItems creates the selectable SpriteRenderer children, and MainMenu or PauseScene add the
 * menu component and step past its fade-in. Waits of 0.4 s after a key and 2.1 s after a fade let
 * transitions finish before asserting. The last test points the Parse event log at a temporary
 * file and reads back the JSON lines that TestParse components write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    /// <summary>
    /// Expected tint of an unselected main-menu item; the selected one is white.
    /// </summary>
    static readonly Color MenuNormal = new Color(0.6f, 0.63f, 0.6f, 1f);
    /// <summary>
    /// Expected tints of an unselected pause item and of Continue while it is disabled after a game
    /// over.
    /// </summary>
    static readonly Color PauseNormal = new Color(0.3f, 0.3f, 0.3f, 1f);
    static readonly Color PauseDisabled = new Color(0.05f, 0.05f, 0.05f, 1f);

    /// <summary>
    /// Creates the sound manager with a "menu" set, which the tests count as the move sound, and a
    /// "menu2" set, which they count as the confirm sound. The object stays inactive until
    /// SoundSets is assigned, so the manager already has its sets when it activates.
    /// </summary>
    private static void Sounds()
    {
        GameObject go = Inactive("Sounds");
        Add<DPSoundManager>(go, s => s.SoundSets = new List<SoundSet>
        {
            new SoundSet { name = "menu", clips = new List<AudioClip> { AudioClip.Create("move", 4410, 1, 44100, false) } },
            new SoundSet { name = "menu2", clips = new List<AudioClip> { AudioClip.Create("ok", 4410, 1, 44100, false) } },
        });
        go.SetActive(true);
    }

    /// <summary>
    /// Number of clips played so far through the source of the named set; the tests compare it
    /// against the count of accepted key presses.
    /// </summary>
    private static int Played(string set)
    {
        return DPSoundManager.instance.GetSource(set).playedClips.Count;
    }

    /// <summary>
    /// Returns the parent still inactive so the caller can add the menu component before
    /// activation; the children are active and each carries the SpriteRenderer whose enabled flag
    /// and color the tests read.
    /// </summary>
    private static GameObject WithItems(string name, params string[] items)
    {
        GameObject go = Inactive(name);
        foreach (string item in items)
            Add<SpriteRenderer>(Inactive(item, go.transform)).gameObject.SetActive(true);
        return go;
    }

    private static SpriteRenderer Item(GameObject menu, string item)
    {
        return menu.transform.Find(item).GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Registers the scenes the menu can load, builds the three-item menu and steps 2.1 s so its
    /// fade-in is over before the test presses keys. fadeoutGame may be null, which the first test
    /// uses.
    /// </summary>
    private static GameObject MainMenu(GameObject fadeout, GameObject fadeoutGame = null)
    {
        UnityHost.AddScene("menu", () => { });
        UnityHost.AddScene("game", () => new GameObject("GameRoot"));
        UnityHost.AddScene("credits", () => new GameObject("CreditsRoot"));
        Sounds();
        GameObject go = WithItems("Menu", "Start", "Configure", "Credits");
        Add<menu>(go, m => { m.fadeout = fadeout; m.fadeoutGame = fadeoutGame; });
        go.SetActive(true);
        UnityHost.StepSeconds(2.1f);
        return go;
    }

    /// <summary>
    /// Compares the summed absolute channel differences against 0.1, so small blending differences
    /// during a fade still pass; the exact-color checks elsewhere use Assert.Equal.
    /// </summary>
    private static void Near(Color expected, Color actual)
    {
        float off = Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a);
        Assert.True(off < 0.1f, expected + " != " + actual);
    }

    /// <summary>
    /// Taps a key, then gives the menu 0.4 s by default to react before the next assertion.
    /// </summary>
    private static void Press(KeyCode key, float wait = 0.4f)
    {
        Tap(key);
        UnityHost.StepSeconds(wait);
    }

    [Fact]
    public void Main_menu_fades_in_moves_with_sounds_and_starts_the_game()
    {
        GameObject m = MainMenu(UnityHost.CreatePrefab("Fade"));

        Assert.True(Item(m, "Credits").enabled);
        Near(Color.white, Item(m, "Start").color);
        Near(MenuNormal, Item(m, "Configure").color);
        Near(MenuNormal, Item(m, "Credits").color);

        // Each accepted move plays exactly one "menu" clip and turns the new item white while the
        // old one returns to the normal tint.
        Press(KeyCode.DownArrow);
        Assert.Equal(1, Played("menu"));
        Assert.Equal(Color.white, Item(m, "Configure").color);
        Assert.Equal(MenuNormal, Item(m, "Start").color);

        Press(KeyCode.UpArrow);
        Assert.Equal(2, Played("menu"));
        Assert.Equal(Color.white, Item(m, "Start").color);

        // Confirm plays "menu2" at once and spawns the fade; the scene changes only after the 2.1
        // s step.
        Tap(KeyCode.Return);
        Assert.Equal(1, Played("menu2"));
        Assert.NotNull(GameObject.Find("Fade(Clone)"));
        UnityHost.StepSeconds(2.1f);
        Assert.Equal("game", Application.loadedLevelName);
        Assert.NotNull(GameObject.Find("GameRoot"));
    }

    /// <summary>
    /// Up once from Start wraps to the last item, Credits. Down three times over three items wraps
    /// back to Start, which loads "game". Only the fade matching the chosen item may exist.
    /// </summary>
    [Theory]
    [InlineData(KeyCode.UpArrow, 1, "credits", "Fade(Clone)", "GameFade(Clone)")]
    [InlineData(KeyCode.DownArrow, 3, "game", "GameFade(Clone)", "Fade(Clone)")]
    public void Menu_selection_wraps_and_confirm_loads_with_its_fade(KeyCode key, int presses, string scene, string fade, string otherFade)
    {
        MainMenu(UnityHost.CreatePrefab("Fade"), UnityHost.CreatePrefab("GameFade"));
        for (int i = 0; i < presses; i++)
            Press(key);

        Tap(KeyCode.Z);
        Assert.NotNull(GameObject.Find(fade));
        Assert.Null(GameObject.Find(otherFade));
        UnityHost.StepSeconds(2.1f);
        Assert.Equal(scene, Application.loadedLevelName);
    }

    [Fact]
    public void Menu_ignores_keys_before_its_fade_in_and_after_a_confirm()
    {
        UnityHost.AddScene("menu", () => { });
        UnityHost.AddScene("game", () => { });
        Sounds();
        GameObject go = WithItems("Menu", "Start", "Configure", "Credits");
        Add<menu>(go, m => m.fadeout = UnityHost.CreatePrefab("Fade"));
        go.SetActive(true);
        // After one frame the items are still disabled because the fade-in has not finished.
        UnityHost.Step();
        Assert.False(Item(go, "Start").enabled);

        // 1.5 s after activation the menu is still fading in, so this move is ignored and no sound
        // plays.
        Press(KeyCode.DownArrow, 1.5f);
        Assert.Equal(0, Played("menu"));

        // At 2.1 s the menu accepts input. The second Z and the following arrow must be ignored
        // after a confirm, leaving exactly one confirm sound and no move sound.
        UnityHost.StepSeconds(0.6f);
        Tap(KeyCode.Z);
        Tap(KeyCode.Z);
        Press(KeyCode.DownArrow);
        Assert.Equal(1, Played("menu2"));
        Assert.Equal(0, Played("menu"));
    }

    [Fact]
    public void Menu_configure_toggles_the_controls_gui_and_waits_for_it_to_close()
    {
        // The counter is removed in finally so the static cGUI event does not keep the handler
        // across tests.
        int toggles = 0;
        Action counter = () => toggles++;
        cGUI.OnGUIToggled += counter;
        try
        {
            GameObject m = MainMenu(UnityHost.CreatePrefab("Fade"));
            Press(KeyCode.DownArrow);
            // Confirming Configure toggles cGUI once and loads nothing, so the scene index stays
            // 0.
            Press(KeyCode.Z);
            Assert.Equal(1, toggles);
            Assert.Equal(0, Application.loadedLevel);

            // While the controls GUI is open, moves are ignored, so the move count stays at the
            // single earlier press.
            Press(KeyCode.DownArrow);
            Assert.Equal(1, Played("menu"));

            // Closing the GUI unlocks the menu: the next Down moves from Configure to Credits.
            cGUI.ToggleGUI();
            Press(KeyCode.DownArrow);
            Assert.Equal(2, Played("menu"));
            Assert.Equal(Color.white, Item(m, "Credits").color);
        }
        finally
        {
            cGUI.OnGUIToggled -= counter;
        }
    }

    /// <summary>
    /// Builds a four-item pause menu and opens it either with Escape or with the
    /// "EnterPauseGameOver" message, then steps 0.4 s so it has faded in. The frame step before
    /// opening lets the component start first.
    /// </summary>
    private static GameObject PauseScene(bool gameOver)
    {
        UnityHost.AddScene("level", () => new GameObject("LevelRoot"));
        UnityHost.AddScene("menu", () => new GameObject("MenuRoot"));
        Sounds();
        GameObject go = WithItems("Pause", "Continue", "Restart", "Configure", "Quit");
        Add<PauseMenu>(go);
        go.SetActive(true);
        UnityHost.Step();
        if (gameOver)
            BaseBehavior.MySendMessage("EnterPauseGameOver", null, null);
        else
            Tap(KeyCode.Escape);
        UnityHost.StepSeconds(0.4f);
        return go;
    }

    [Fact]
    public void Escape_pauses_fades_in_moves_and_resume_unpauses_with_events()
    {
        UnityHost.AddScene("level", () => { });
        Sounds();
        GameObject go = WithItems("Pause", "Continue", "Restart", "Configure", "Quit");
        PauseMenu p = Add<PauseMenu>(go);
        go.SetActive(true);
        int paused = 0, unpaused = 0;
        float lastPerc = -1f;
        p.OnPauseEffects += () => paused++;
        p.OnUnpauseEffects += () => unpaused++;
        p.OnPauseProcessing += perc => lastPerc = perc;
        UnityHost.Step();

        // Pausing sets timeScale to 0 at once and fires OnPauseEffects a single time.
        Tap(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1, paused);
        // Time.time stays frozen through the 0.4 s step while the menu still fades in, so the fade
        // does not depend on scaled time; OnPauseProcessing reports progress close to 1 by then.
        float frozen = Time.time;
        UnityHost.StepSeconds(0.4f);
        Assert.Equal(frozen, Time.time);
        Assert.InRange(lastPerc, 0.9f, 1f);
        Assert.True(Item(go, "Quit").enabled);
        Assert.Equal(Color.white, Item(go, "Continue").color);
        Assert.Equal(PauseNormal, Item(go, "Restart").color);

        Press(KeyCode.DownArrow);
        Assert.Equal(1, Played("menu"));
        Assert.Equal(Color.white, Item(go, "Restart").color);
        Assert.Equal(PauseNormal, Item(go, "Continue").color);
        Press(KeyCode.UpArrow);
        Assert.Equal(Color.white, Item(go, "Continue").color);

        // Confirming Continue plays the confirm sound, but unpausing waits for the 0.4 s fade-out:
        // OnUnpauseEffects fires then, timeScale returns to 1 and the items are disabled, with no
        // scene load.
        Tap(KeyCode.Z);
        Assert.Equal(1, Played("menu2"));
        Assert.Equal(0, unpaused);
        UnityHost.StepSeconds(0.4f);
        Assert.Equal(1, unpaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Item(go, "Continue").enabled);
        Assert.Equal(0, Application.loadedLevel);
    }

    /// <summary>
    /// With four items, Up once from Continue wraps to Quit and Down four times returns to
    /// Continue. After a game over Continue stays disabled and is skipped, so Up once still reaches
    /// Quit and Down three times over Restart, Configure and Quit wraps to Restart. Every press
    /// still plays one move sound.
    /// </summary>
    [Theory]
    [InlineData(false, KeyCode.UpArrow, 1, "Quit")]
    [InlineData(false, KeyCode.DownArrow, 4, "Continue")]
    [InlineData(true, KeyCode.UpArrow, 1, "Quit")]
    [InlineData(true, KeyCode.DownArrow, 3, "Restart")]
    public void Pause_selection_wraps_over_four_items_or_three_without_resume(bool gameOver, KeyCode key, int presses, string selected)
    {
        GameObject go = PauseScene(gameOver);
        Assert.Equal(gameOver ? PauseDisabled : Color.white, Item(go, "Continue").color);
        for (int i = 0; i < presses; i++)
        {
            Press(key);
            if (gameOver)
                Assert.Equal(PauseDisabled, Item(go, "Continue").color);
        }

        Assert.Equal(Color.white, Item(go, selected).color);
        Assert.Equal(presses, Played("menu"));
    }

    /// <summary>
    /// One Down selects Restart, which reloads "level"; three select Quit, which loads "menu".
    /// Either way timeScale must be back to 1 in the new scene.
    /// </summary>
    [Theory]
    [InlineData(1, "level", "LevelRoot")]
    [InlineData(3, "menu", "MenuRoot")]
    public void Pause_restart_reloads_the_level_and_quit_loads_the_menu_unfrozen(int downs, string scene, string root)
    {
        PauseScene(false);
        for (int i = 0; i < downs; i++)
            Press(KeyCode.DownArrow);

        Press(KeyCode.Return);
        Assert.Equal(scene, Application.loadedLevelName);
        Assert.NotNull(GameObject.Find(root));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Pause_configure_toggles_the_gui_and_locks_the_menu_until_it_closes()
    {
        GameObject go = PauseScene(false);
        // Two Downs select Configure and Z opens the GUI. The next Down is ignored, so the count
        // stays 2 and the game stays paused.
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Z);
        Press(KeyCode.DownArrow);
        Assert.Equal(2, Played("menu"));
        Assert.Equal(0f, Time.timeScale);

        // After the GUI closes, Down moves from Configure to Quit and is counted.
        cGUI.ToggleGUI();
        Press(KeyCode.DownArrow);
        Assert.Equal(3, Played("menu"));
        Assert.Equal(Color.white, Item(go, "Quit").color);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Pause_closes_on_escape_or_the_exit_pause_message(bool byMessage)
    {
        GameObject go = PauseScene(false);
        if (byMessage)
            BaseBehavior.MySendMessage("ExitPause", null, null);
        else
            Tap(KeyCode.Escape);
        UnityHost.StepSeconds(0.4f);

        // After closing, the items are disabled, and a new Escape pauses again, so the close left
        // the menu ready to reopen.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Item(go, "Restart").enabled);
        Tap(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
    }

    /// <summary>
    /// In game-over mode Escape does not close the menu, so timeScale stays 0.
    /// </summary>
    [Fact]
    public void Pause_on_game_over_is_not_left_with_escape()
    {
        PauseScene(true);
        Tap(KeyCode.Escape);
        UnityHost.StepSeconds(0.4f);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Menu_tracks_an_app_open_and_start_and_end_save_time_and_device()
    {
        // The static log path is swapped for a temporary file and restored in finally so other
        // tests keep the previous path.
        string file = Path.GetTempFileName();
        string before = Parse.ParseEventLog.FilePath;
        Parse.ParseEventLog.FilePath = file;
        try
        {
            // Each TestParse is configured while inactive, so its tipo is set before it activates.
            // The steps place the StartGame save 1 s in and the EndGame save at 3 s.
            Add<TestParse>(Inactive("Menu"), t => t.tipo = ParseTipo.Menu).gameObject.SetActive(true);
            UnityHost.StepSeconds(1f);
            Add<TestParse>(Inactive("Start"), t => t.tipo = ParseTipo.StartGame).gameObject.SetActive(true);
            UnityHost.StepSeconds(2f);
            Add<TestParse>(Inactive("End"), t => t.tipo = ParseTipo.EndGame).gameObject.SetActive(true);
            UnityHost.Step();

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            JsonElement open = JsonDocument.Parse(lines[0]).RootElement;
            Assert.Equal("event", open.GetProperty("type").GetString());
            Assert.Equal("AppOpened", open.GetProperty("name").GetString());
            // Lines after the AppOpened event hold the two saves in order; Tempo is the time at
            // which each was written, checked to two decimal places, and ident is the device
            // identifier.
            string[] classes = { "InicioJogo", "FimJogo" };
            float[] times = { 1f, 3f };
            for (int i = 0; i < 2; i++)
            {
                JsonElement save = JsonDocument.Parse(lines[i + 1]).RootElement;
                Assert.Equal("save", save.GetProperty("type").GetString());
                Assert.Equal(classes[i], save.GetProperty("className").GetString());
                JsonElement fields = save.GetProperty("fields");
                Assert.Equal(times[i], fields.GetProperty("Tempo").GetSingle(), 2);
                Assert.Equal(SystemInfo.deviceUniqueIdentifier, fields.GetProperty("ident").GetString());
            }
        }
        finally
        {
            Parse.ParseEventLog.FilePath = before;
            File.Delete(file);
        }
    }
}
