// The game's part, which can't run here: loads BattleWear as the game's mod loader does, then
// builds a run, a combat, a rest site and the character-select screens on the stand-in engine,
// firing the timers and clicking the mouse. What the mod logs is the output; "> " lines are ours.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Godot;
using Mesugaki.Core;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;

public static class Example
{
    public static void Main()
    {
        LoadMod();
        var (regent, hero, heroSpine, run) = Combat(80, 4096);
        foreach (var hp in new[] { 80, 50, 20 })
        {
            regent.Creature.CurrentHp = hp;
            Tick(run);
            Console.WriteLine($"> combat, HP {hp}/80: {Shown(heroSpine)}, playing {Anim(heroSpine)}");
        }
        hero.StartDeathAnim(true);
        regent.Creature.CurrentHp = 80;
        Tick(run);
        Console.WriteLine($"> dying, HP 80/80: {Shown(heroSpine)}");

        var (_, resterSpine) = RestSite(run, 10);
        Tick(run);
        Console.WriteLine($"> rest site, HP 10/70: {Shown(resterSpine)}");

        var (bg, bgSpine) = RegentBg(4096);
        Console.WriteLine($"> regent select: {Handlers(bg)} skin handler(s) left");
        foreach (var at in new Vector2[] { new(1000, 800), new(1000, 800), new(1000, 800), new(250, 150) })
        {
            Click(bg, at);
            Console.WriteLine($"> click at {at}: {Shown(bgSpine)}, playing {Anim(bgSpine)}");
        }

        var (screen, defectBg, defectSpine) = SelectScreen();
        screen.SelectCharacter(new NCharacterSelectButton(), new Defect());
        Click(defectBg, new(1000, 800));
        Console.WriteLine($"> defect select, one click: {Shown(defectSpine)}, playing {Anim(defectSpine)}");

        GlobalTouchHook.OnTouch();
        GlobalTouchHook.OnTouchLambda();
        Console.WriteLine($"> Mesugaki touch hook called twice, touches counted: {GlobalTouchHook.Touches}");
    }

    /// <summary>Blank placeholder stage files (the art is not in the repository) and the other
    /// skin mod, then the mod, loaded by its manifest as the game does.</summary>
    public static void LoadMod()
    {
        foreach (var file in new[] { "stage2", "stage3", "cs_stage2", "cs_stage3" })
            Skin(4096, 4096).TakeOverPath($"res://battlewear/regent/{file}.tres");
        foreach (var file in new[] { "stage2", "cs_stage2" })
            Skin(2563, 1203).TakeOverPath($"res://battlewear/defect/{file}.tres");
        Assembly.Load("Mesugaki");
        var dir = AppContext.BaseDirectory;
        var id = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "BattleWear.json"))).RootElement.GetProperty("id").GetString();
        foreach (var type in Assembly.LoadFrom(Path.Combine(dir, $"{id}.dll")).GetTypes())
            if (type.GetCustomAttribute<ModInitializerAttribute>() is { } init)
                type.GetMethod(init.InitializerMethod)!.Invoke(null, null);
    }

    public static void Tick(NRun run) => run.GlobalUi!.GetNodeOrNull("BattleWearTimer")!.EmitSignal(Timer.SignalName.Timeout);

    /// <summary>A run in its own tree, in combat: a regent whose skin has pages of page x page, and an enemy.</summary>
    public static (Player, NCreature, Node2D, NRun) Combat(int maxHp, int page)
    {
        var run = new NRun();
        new SceneTree().Root.AddChild(run);
        CombatManager.Instance.IsInProgress = true;
        var player = new Player(new Regent(), maxHp);
        var hero = new NCreature { Name = "Regent", Entity = player.Creature };
        var spine = Spine(Skin(page, page), "Idle");
        hero.AddChild(spine);
        var room = new NCombatRoom();
        room.AddChild(hero);
        room.AddChild(new NCreature { Name = "Enemy", Entity = new Creature { MaxHp = 40, CurrentHp = 40 } });
        run.AddChild(room);
        return (player, hero, spine, run);
    }

    public static (NRestSiteCharacter, Node2D) RestSite(NRun run, int hp)
    {
        var rester = new NRestSiteCharacter { Player = new Player(new Defect(), 70) { Creature = { CurrentHp = hp } } };
        var spine = Spine(Skin(2563, 1203), "idle");
        rester.AddChild(spine);
        run.AddChild(rester);
        return (rester, spine);
    }

    public static (NCharacterSelectScreen, Control, Node2D) SelectScreen()
    {
        var screen = new NCharacterSelectScreen { _bgContainer = new Control() };
        screen.AddChild(screen._bgContainer);
        var defectBg = new Control { Name = "DEFECT_bg", Size = new(1920, 1080) };
        var spine = Spine(Skin(2563, 1203), "animation");
        defectBg.AddChild(spine);
        screen._bgContainer.AddChild(new Control { Name = "REGENT_bg" });
        screen._bgContainer.AddChild(defectBg);
        new SceneTree().Root.AddChild(screen);
        return (screen, defectBg, spine);
    }

    /// <summary>The regent's character-select bg: three touch boxes, each with the skin's own handler.</summary>
    public static (NRegentCharacterSelectBg, Node2D) RegentBg(int page)
    {
        var bg = new NRegentCharacterSelectBg { Size = new(1920, 1080) };
        var spine = Spine(Skin(page, page), "Idle");
        bg.AddChild(spine);
        for (int i = 1; i <= 3; i++)
        {
            var box = new Control { Name = $"Touch_Box_0{i}", Position = new(200 * i, 100), Size = new(100, 100) };
            box.Connect(Control.SignalName.GuiInput, Callable.From(() => Console.WriteLine("> skin touch handler ran")));
            bg.AddChild(box);
        }
        new SceneTree().Root.AddChild(bg);
        return (bg, spine);
    }

    public static int Handlers(Node bg) => Enumerable.Range(1, 3)
        .Sum(i => bg.GetNodeOrNull($"Touch_Box_0{i}")!.GetSignalConnectionList(Control.SignalName.GuiInput).Count);

    /// <summary>Blank skeleton data whose atlas page 0 is w x h.</summary>
    public static Resource Skin(int w, int h)
    {
        var atlas = new Resource();
        atlas.Set("textures", new Godot.Collections.Array { new PlaceholderTexture2D { Size = new(w, h) } });
        var data = new Resource();
        data.Set("atlas_res", atlas);
        return data;
    }

    public static Node2D Spine(Resource skin, string anim)
    {
        var spine = ClassDB.Instantiate("SpineSprite").As<Node2D>();
        spine.Set("skeleton_data_res", skin);
        new SpineAnimationAccess(new MegaSprite(spine)).SetAnimation(anim, true, 0);
        return spine;
    }

    /// <summary>Which stage file the spine shows, or its own skin.</summary>
    public static string Shown(Node spine) =>
        spine.Get("skeleton_data_res").As<Resource>().ResourcePath is { Length: > 0 } path ? path : "own skin";

    public static string? Anim(Node spine) =>
        new SpineAnimationAccess(new MegaSprite(spine)).GetCurrentTrack(0)?.GetAnimation().GetName();

    /// <summary>Press, a poll, release, a poll: one left click as the game's frames would see it.</summary>
    public static void Click(Node bg, Vector2 at)
    {
        Press(bg, at, true);
        Press(bg, at, false);
    }

    public static void Press(Node bg, Vector2 at, bool pressed)
    {
        Input.ParseInputEvent(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = pressed, Position = at });
        bg.GetNodeOrNull("DBWInputPoller")!.EmitSignal(Timer.SignalName.Timeout);
    }
}
