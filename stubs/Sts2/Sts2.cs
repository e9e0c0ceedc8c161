// Stand-in for the card game that hosts BattleWear (assembly sts2): only the members that
// BattleWear, example/ and tests/ call, doing their plain work. What the mod patches is not
// inlined, so a caller compiled before patching still goes through the patch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;

namespace MegaCrit.Sts2.Core.Nodes
{
    public class NRun : Control
    {
        public static NRun? Instance { get; private set; }
        public NGlobalUi? GlobalUi { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _Ready()
        {
            Instance = this;
            if (GlobalUi == null) AddChild(GlobalUi = new NGlobalUi { Name = "GlobalUi" });
        }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.CommonUi
{
    public class NGlobalUi : Control { }
}

namespace MegaCrit.Sts2.Core.Nodes.Rooms
{
    public class NCombatRoom : Control
    {
        public static NCombatRoom? Instance { get; private set; }
        public IEnumerable<Combat.NCreature> CreatureNodes => GetChildren().OfType<Combat.NCreature>();
        public override void _Ready() => Instance = this;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Combat
{
    public class NCreature : Control
    {
        public Creature? Entity { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float StartDeathAnim(bool shouldRemove) => 0f;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.RestSite
{
    public class NRestSiteCharacter : Node2D
    {
        public Player? Player { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _Ready() { }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect
{
    public class NRegentCharacterSelectBg : Control
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _Ready() { }
    }

    public class NCharacterSelectButton : Control { }

    public class NCharacterSelectScreen : Control
    {
        public Control? _bgContainer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectCharacter(NCharacterSelectButton charSelectButton, CharacterModel characterModel) { }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Screens.MainMenu
{
    public class NMainMenu : Control { }
}

namespace MegaCrit.Sts2.Core.Combat
{
    public class CombatManager
    {
        public static CombatManager Instance { get; } = new();
        public bool IsInProgress { get; set; }
    }
}

namespace MegaCrit.Sts2.Core.Entities.Creatures
{
    public class Creature
    {
        public int CurrentHp { get; set; }
        public int MaxHp { get; set; }
        public Player? Player { get; set; }
        public bool IsPlayer => Player != null;
    }
}

namespace MegaCrit.Sts2.Core.Entities.Players
{
    public class Player
    {
        public Player(CharacterModel character, int maxHp)
        {
            Character = character;
            Creature = new Creature { Player = this, MaxHp = maxHp, CurrentHp = maxHp };
        }

        public CharacterModel Character { get; }
        public Creature Creature { get; }
    }
}

namespace MegaCrit.Sts2.Core.Models
{
    public record ModelId(string Entry);

    public abstract class CharacterModel
    {
        public abstract ModelId Id { get; }
    }
}

namespace MegaCrit.Sts2.Core.Models.Characters
{
    public class Regent : CharacterModel { public override ModelId Id { get; } = new("REGENT"); }
    public class Defect : CharacterModel { public override ModelId Id { get; } = new("DEFECT"); }
}

namespace MegaCrit.Sts2.Core.Logging
{
    public enum LogType { Generic }

    public class Logger
    {
        public Logger(string? name, LogType type) { }

        public void Info(string message) => Console.WriteLine($"INFO  {message}");
        public void Error(string message) => Console.WriteLine($"ERROR {message}");
    }
}

namespace MegaCrit.Sts2.Core.Modding
{
    public class ModInitializerAttribute(string initializerMethod) : Attribute
    {
        public string InitializerMethod { get; } = initializerMethod;
    }
}

namespace MegaCrit.Sts2.Core.Bindings.MegaSpine
{
    /// <summary>Wraps a SpineSprite; its animation tracks live in the node's property bag here.</summary>
    public class MegaSprite(Variant sprite)
    {
        internal readonly GodotObject Node = sprite.AsGodotObject()!;
        internal GodotObject? Data => Node.Get("skeleton_data_res").AsGodotObject();
    }

    public readonly struct SpineAnimationAccess(MegaSprite sprite)
    {
        public void SetAnimation(string name, bool loop, int track)
        {
            sprite.Node.Set($"track{track}", name);
            sprite.Node.Set($"track{track}_data", sprite.Data);
            sprite.Node.Set($"track{track}_queued", "");
        }

        public void AddAnimation(string name, float delay, bool loop, int track) =>
            sprite.Node.Set($"track{track}_queued", name);

        // Spine builds a new animation state for new skeleton data: a track lasts while its data is shown.
        public MegaTrackEntry? GetCurrentTrack(int track) =>
            sprite.Node.Get($"track{track}").As<string>() is { } name
            && sprite.Node.Get($"track{track}_data").AsGodotObject() == sprite.Data ? new MegaTrackEntry(name) : null;
    }

    public class MegaTrackEntry(string animation)
    {
        public MegaAnimation GetAnimation() => new(animation);
    }

    public class MegaAnimation(string name)
    {
        public string GetName() => name;
    }
}
