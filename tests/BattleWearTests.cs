/*
 * Loads the mod once through the example's LoadMod, then builds combat, rest-site and
 * character-select scenes with the example's helpers. Each test drives its scene by firing the
 * mod's timers and posting mouse presses, then reads back which stage file a spine shows and which
 * animation it plays. The load output is captured once and checked by the first test.
 */
using System;
using System.IO;
using System.Linq;
using BattleWear;
using Godot;
using HarmonyLib;
using Mesugaki.Core;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using Xunit;
using static Example;

// Harmony's patches and the mod's profiles are global: one class, so the tests run one at a time.
public class BattleWearTests
{
    private static readonly string LoadLog;
    /// <summary>
    /// Background lies inside the 1920 x 1080 bg but outside every touch box, which RegentBg puts
    /// at x 200i to 200i + 100, y 100 to 200. TouchBox2 (450, 150) falls inside box 2, which spans
    /// 400 to 500.
    /// </summary>
    private static readonly Vector2 Background = new(1000, 800), TouchBox2 = new(450, 150);

    /// <summary>
    /// The static constructor runs once, before any test, so the mod's patches are applied a single
    /// time and its initialization log is kept for the load test.
    /// </summary>
    static BattleWearTests() => LoadLog = Capture(LoadMod);

    /// <summary>
    /// Console.Out is restored in finally, so a failing action can't leave later tests writing into
    /// this StringWriter.
    /// </summary>
    private static string Capture(Action action)
    {
        var log = new StringWriter();
        var previous = Console.Out;
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(previous); }
        return log.ToString();
    }

    /// <summary>
    /// The regent's stage counter outlives each test, so it is reset to 1 here and every bg starts
    /// from its first stage.
    /// </summary>
    private static (NRegentCharacterSelectBg, Node2D) RegentBg(int page)
    {
        CharSelectCore.Regent.Stage = 1;
        return Example.RegentBg(page);
    }

    [Fact]
    public void Load_applies_the_patches_and_names_the_owned_skins()
    {
        Assert.Contains("[BattleWear] initialized — battle-wear driver armed; skins: regent (3 stages), defect (2 stages).", LoadLog);
        Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(NRegentCharacterSelectBg), "_Ready")));
    }

    [Fact]
    public void Combat_wears_the_skin_by_hp_with_one_timer_and_replays_the_animation()
    {
        var (player, _, spine, run) = Combat(80, 4096);
        // AddChild already ran _Ready. A second call must still leave a single timer under
        // GlobalUi.
        run._Ready();
        Assert.Single(run.GlobalUi!.GetChildren().OfType<Timer>());
        player.Creature.CurrentHp = 50;
        Tick(run);
        Assert.Equal("res://battlewear/regent/stage2.tres", Shown(spine));
        Assert.Equal("Idle", Anim(spine));
        // With combat over, dropping to 10 HP must not move the skin on, so stage2 stays.
        CombatManager.Instance.IsInProgress = false;
        player.Creature.CurrentHp = 10;
        Tick(run);
        Assert.Equal("res://battlewear/regent/stage2.tres", Shown(spine));
    }

    [Fact]
    public void Hp_to_stage_at_the_edges()
    {
        var (player, _, spine, run) = Combat(90, 4096);
        // With 90 max HP, 61 still shows the own skin and 60 shows stage2. At 0 it shows stage3,
        // and back at 90 the own skin returns, so stages go both ways.
        foreach (var (hp, shown) in new[] { (90, "own skin"), (61, "own skin"), (60, "res://battlewear/regent/stage2.tres"),
                     (0, "res://battlewear/regent/stage3.tres"), (90, "own skin") })
        {
            player.Creature.CurrentHp = hp;
            Tick(run);
            Assert.Equal(shown, Shown(spine));
        }
    }

    [Fact]
    public void Death_leaves_the_skin_alone()
    {
        var (player, hero, spine, run) = Combat(80, 4096);
        player.Creature.CurrentHp = 10;
        Tick(run);
        // After the death animation starts, healing back to 80 must leave stage3 on.
        hero.StartDeathAnim(true);
        player.Creature.CurrentHp = 80;
        Tick(run);
        Assert.Equal("res://battlewear/regent/stage3.tres", Shown(spine));
    }

    [Fact]
    public void Rest_site_character_is_tracked_once_worn_and_dropped_when_freed()
    {
        var (_, _, _, run) = Combat(80, 4096);
        CombatManager.Instance.IsInProgress = false;
        var (rester, spine) = RestSite(run, 10);
        // Re-running _Ready on a rester that is already in the tree checks it is listed only once.
        rester._Ready();
        Assert.Single(BattleWear.BattleWear.RestChars, rester);
        Tick(run);
        Assert.Equal("res://battlewear/defect/stage2.tres", Shown(spine));
        // Free only marks the node invalid, and the next tick must drop it from the list.
        rester.Free();
        Tick(run);
        Assert.DoesNotContain(rester, BattleWear.BattleWear.RestChars);
    }

    [Fact]
    public void Regent_select_silences_the_skin_steps_the_stage_and_plays_touch_animations()
    {
        var (bg, spine) = RegentBg(4096);
        // The mod has disconnected all three skin handlers from the touch boxes.
        Assert.Equal(0, Handlers(bg));
        // Background clicks step stage2, stage3, then back to the own skin, and Idle keeps playing
        // after each swap.
        foreach (var shown in new[] { "res://battlewear/regent/cs_stage2.tres", "res://battlewear/regent/cs_stage3.tres", "own skin" })
        {
            Click(bg, Background);
            Assert.Equal(shown, Shown(spine));
            Assert.Equal("Idle", Anim(spine));
        }
        // A touch-box click plays Touch_Foot with Idle queued after it. After stepping back to the
        // own skin, the stage is 1 again.
        Click(bg, TouchBox2);
        Assert.Equal("Touch_Foot", Anim(spine));
        Assert.Equal("Idle", spine.Get("track0_queued").As<string>());
        Assert.Equal(1, CharSelectCore.Regent.Stage);
    }

    [Fact]
    public void Another_skin_is_left_alone_in_combat_and_on_select()
    {
        // A 1024 page doesn't match the 4096 stage files, so the skin counts as another one:
        // nothing is swapped, no poller is added and the handlers stay.
        var (player, _, spine, run) = Combat(80, 1024);
        player.Creature.CurrentHp = 10;
        Tick(run);
        Assert.Equal("own skin", Shown(spine));
        var (bg, _) = RegentBg(1024);
        Assert.False(bg.HasNode("DBWInputPoller"));
        Assert.Equal(3, Handlers(bg));
    }

    [Fact]
    public void Poller_clicks_once_per_press_that_starts_on_the_catcher()
    {
        var (bg, spine) = RegentBg(4096);
        // Two polls with the button held, then a release, make one click. A press that starts at
        // (5000, 5000), off the bg, and is released over it makes none.
        Press(bg, Background, true);
        Press(bg, Background, true);
        Press(bg, Background, false);
        Assert.Equal("res://battlewear/regent/cs_stage2.tres", Shown(spine));
        Press(bg, new(5000, 5000), true);
        Press(bg, Background, true);
        Press(bg, Background, false);
        Assert.Equal("res://battlewear/regent/cs_stage2.tres", Shown(spine));
    }

    [Fact]
    public void Defect_select_attaches_to_its_bg_only()
    {
        CharSelectCore.Defect.Stage = 1;
        var (screen, defectBg, spine) = SelectScreen();
        // Selecting the regent on this screen must log nothing. Only the defect's bg gets the
        // click handling.
        Assert.Empty(Capture(() => screen.SelectCharacter(new NCharacterSelectButton(), new Regent())));
        screen.SelectCharacter(new NCharacterSelectButton(), new Defect());
        Click(defectBg, Background);
        Assert.Equal("res://battlewear/defect/cs_stage2.tres", Shown(spine));
        Assert.Equal("animation", Anim(spine));
    }

    [Fact]
    public void Mesugaki_touch_hook_is_neutralized_on_regent_select()
    {
        RegentBg(4096);
        GlobalTouchHook.OnTouch();
        GlobalTouchHook.OnTouchLambda();
        Assert.Equal(0, GlobalTouchHook.Touches);
    }

    [Fact]
    public void Stage_data_missing_or_of_another_page_is_null_and_logged_once()
    {
        // Stage2 is registered with a 1024 page against an expected 4096, and stage3 isn't
        // registered at all. Both give null, and each caller's error appears once over two rounds.
        var set = new WearSet { PathBase = "battlewear/test", Prefix = "stage", PageW = 4096, PageH = 4096 };
        Skin(1024, 1024).TakeOverPath("res://battlewear/test/stage2.tres");
        var log = Capture(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                Assert.Null(BattleWear.BattleWear.GetStageData(set, 2, "caller-a"));
                Assert.Null(BattleWear.BattleWear.GetStageData(set, 3, "caller-b"));
            }
        }).Split('\n');
        Assert.Single(log, l => l.StartsWith("ERROR caller-a") && l.Contains("res://battlewear/test/stage2.tres"));
        Assert.Single(log, l => l.StartsWith("ERROR caller-b") && l.Contains("res://battlewear/test/stage3.tres"));
    }
}
