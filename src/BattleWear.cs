using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BattleWear;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using MegaCrit.Sts2.Core.Nodes.Screens.MainMenu;
using MegaCrit.Sts2.Core.Modding;
using Logger = MegaCrit.Sts2.Core.Logging.Logger;

namespace BattleWear;

// ---- Battle-wear watcher ---------------------------------------------------

/// <summary>
/// Installs the battle-wear timer on NRun._Ready.
/// </summary>
[HarmonyPatch(typeof(NRun), "_Ready")]
internal static class BattleWearTimerPatch
{
    private const string TimerName = "BattleWearTimer";

    [HarmonyPostfix]
    private static void Postfix(NRun __instance)
    {
        try
        {
            var globalUi = __instance.GlobalUi;
            if (globalUi == null) return;

            // NRun._Ready can run more than once, and the named child keeps each GlobalUi down to
            // a single wear timer.
            if (globalUi.HasNode(TimerName)) return;

            var timer = new Timer
            {
                Name = TimerName,
                WaitTime = 0.1,
                OneShot = false,
                Autostart = true,
                ProcessCallback = Timer.TimerProcessCallback.Idle,
                ProcessMode = Node.ProcessModeEnum.Always,
            };
            timer.Timeout += BattleWear.Tick;
            globalUi.AddChild(timer);
            timer.Start();
            ModEntry.Log.Info("wear timer attached.");
        }
        catch (Exception e)
        {
            ModEntry.Log.Error($"failed to attach wear timer: {e}");
        }
    }
}

/// <summary>
/// Tracks rest-site characters.
/// </summary>
[HarmonyPatch(typeof(NRestSiteCharacter), "_Ready")]
internal static class RestSiteCharacterTrackPatch
{
    [HarmonyPostfix]
    private static void Postfix(NRestSiteCharacter __instance)
    {
        try
        {
            // The Contains check stops the same node from being added twice when _Ready runs
            // again.
            if (__instance != null && !BattleWear.RestChars.Contains(__instance))
                BattleWear.RestChars.Add(__instance);
        }
        catch { }
    }
}

/// <summary>
/// Forwards creature death animations to the wear driver.
/// </summary>
[HarmonyPatch(typeof(NCreature), "StartDeathAnim")]
internal static class CreatureDeathPatch
{
    [HarmonyPostfix]
    private static void Postfix(NCreature __instance)
    {
        try
        {
            BattleWear.OnCreatureDeath(__instance);
        }
        catch (Exception e)
        {
            ModEntry.Log.Error($"death patch failed: {e}");
        }
    }
}

// ---- Battle-wear driver ----------------------------------------------------
// One 10 Hz tick wears every tracked player node: the lower its HP, the later
// the stage of its skin. Stage files are looked up once per set and stage.

/// <summary>A skin's stage files: <c>res://{PathBase}/{Prefix}{n}.tres</c>.</summary>
internal sealed class WearSet
{
    public required string PathBase;
    public required string Prefix;
    public required int PageW;
    public required int PageH;
    /// <summary>Stage 1: the skin's own data, captured once and never overwritten.</summary>
    public Resource? Pristine;
    // A failed load is kept as null too, so a 10–20 Hz caller logs it once.
    internal readonly Dictionary<int, Resource?> Loaded = new();
}

/// <summary>A MegaSprite over a node, with the Variant it wraps disposed at the end of the using.</summary>
internal sealed class MegaScope : IDisposable
{
    private readonly Variant _variant;
    private readonly MegaSprite _sprite;

    public MegaScope(Node node)
    {
        _variant = node;
        _sprite = new MegaSprite(_variant);
    }

    public static explicit operator MegaSprite(MegaScope scope) => scope._sprite;

    public void Dispose() => _variant.Dispose();
}

/// <summary>Swaps each player's skin to the wear stage its HP calls for.</summary>
internal static class BattleWear
{
    private sealed class NodeWear
    {
        public int Stage = 1;          // the node starts on its own skin
        public bool Dead;
    }

    internal static readonly List<NRestSiteCharacter> RestChars = new();

    private static readonly ConditionalWeakTable<Node, NodeWear> Worn = new();

    // Battle sets share the page sizes and stage counts of the character-select profiles; only
    // the file prefix differs.
    private static readonly Dictionary<string, (WearSet Set, int Stages)> BattleSets =
        new[] { CharSelectCore.Regent, CharSelectCore.Defect }.ToDictionary(
            p => p.Name,
            p => (new WearSet { PathBase = p.Set.PathBase, Prefix = "stage", PageW = p.PageW, PageH = p.PageH }, p.MaxStage),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>Stage data of <paramref name="set"/>, loaded once; null when missing or of another page size.</summary>
    internal static Resource? GetStageData(WearSet set, int stage, string who)
    {
        if (set.Loaded.TryGetValue(stage, out var cached)) return cached;
        var path = $"res://{set.PathBase}/{set.Prefix}{stage}.tres";
        Resource? data = null;
        try
        {
            data = ResourceLoader.Load(path);
            if (data == null)
                ModEntry.Log.Error($"{who}: stage {stage} data not found at {path}.");
            else if (CharSelectCore.PageSizeOf(data) != (set.PageW, set.PageH))
            {
                ModEntry.Log.Error($"{who}: {path} atlas page is not {set.PageW}x{set.PageH}, ignored.");
                data = null;
            }
        }
        catch (Exception e)
        {
            ModEntry.Log.Error($"{who}: loading {path} failed: {e.Message}");
        }
        set.Loaded[stage] = data;
        return data;
    }

    /// <summary>Whether the character's wear files are in the game's resources (patch time).</summary>
    internal static bool OwnsCharacter(string id) =>
        BattleSets.TryGetValue(id, out var b)
        && ResourceLoader.Exists($"res://{b.Set.PathBase}/{b.Set.Prefix}2.tres");

    internal static string DescribeSkins()
    {
        var owned = BattleSets.Where(kv => OwnsCharacter(kv.Key))
            .Select(kv => $"{kv.Key} ({kv.Value.Stages} stages)").ToList();
        return owned.Count == 0 ? "none" : string.Join(", ", owned);
    }

    internal static void OnCreatureDeath(NCreature node) => Worn.GetOrCreateValue(node).Dead = true;

    /// <summary>Wear timer callback.</summary>
    internal static void Tick()
    {
        try
        {
            RestChars.RemoveAll(n => !GodotObject.IsInstanceValid(n));
            foreach (var rest in RestChars) Wear(rest, rest.Player?.Creature);
            if (!CombatManager.Instance.IsInProgress || NCombatRoom.Instance is not { } room) return;
            foreach (var node in room.CreatureNodes)
                if (node.Entity is { IsPlayer: true } creature) Wear(node, creature);
        }
        catch (Exception e)
        {
            ModEntry.Log.Error($"wear tick failed: {e}");
        }
    }

    private static void Wear(Node node, Creature? creature)
    {
        try
        {
            var state = Worn.GetOrCreateValue(node);
            // A dying node is left alone, so its death animation is not cut by a swap.
            if (state.Dead || creature?.Player is not { } player || creature.MaxHp <= 0) return;
            if (!BattleSets.TryGetValue(player.Character.Id.Entry, out var b)) return;
            var spine = CharSelectCore.ResolveSpine(node);
            if (spine?.Get("skeleton_data_res").AsGodotObject() is not Resource data) return;
            // Another skin of this character has other atlas pages, and is not ours to wear.
            if (CharSelectCore.PageSizeOf(data) != (b.Set.PageW, b.Set.PageH)) return;
            b.Set.Pristine ??= data;
            int stage = Math.Clamp(1 + (creature.MaxHp - creature.CurrentHp) * b.Stages / creature.MaxHp, 1, b.Stages);
            if (stage == state.Stage) return;
            var who = $"battle/{player.Character.Id.Entry}";
            var target = stage == 1 ? b.Set.Pristine : GetStageData(b.Set, stage, who);
            if (target == null) return;
            using var s = new MegaScope(spine);
            var access = new SpineAnimationAccess((MegaSprite)s);
            // Setting new skeleton data drops the playing animation, so it is started again.
            var anim = access.GetCurrentTrack(0)?.GetAnimation().GetName();
            spine.Set("skeleton_data_res", target);
            if (anim != null) access.SetAnimation(anim, true, 0);
            state.Stage = stage;
            ModEntry.Log.Info($"{who}: stage {stage}/{b.Stages} at {creature.CurrentHp}/{creature.MaxHp} HP.");
        }
        catch (Exception e)
        {
            ModEntry.Log.Error($"wear failed for {node.Name}: {e}");
        }
    }
}

// ---- Character-select character toggle (Regent + Defect) -------------------
// Click the bg character → step the displayed skin; click the body-part Touch
// areas → play that part's interaction animation.
// The mechanism is identical for every owned piece; only the character specs
// (page size, stage count, idle animation, touch targets) differ, so this is
// one generic core instead of two copies.

internal sealed class CsProfile
{
    public required string Name;
    public required int PageW;
    public required int PageH;
    public required int MaxStage;
    public required string IdleAnim;
    public required WearSet Set;
    public bool Dead;
    public bool WasPressed;            // last-frame mouse state (input poller)
    public string[] TouchBoxNames = Array.Empty<string>(); // Touch_Box_01..n
    public string[] TouchAnims = Array.Empty<string>();    // parallel animations
    public int Stage = 1;
}

/// <summary>Generic per-character toggle core.</summary>
internal static class CharSelectCore
{
    private const string OverlayName = "DBWCharSelectClickCatcher";
    private const string PollerName = "DBWInputPoller";

    /// <summary>Called from the character-select postfixes.</summary>
    internal static void Attach(Control bg, CsProfile p)
    {
        if (p.Dead) return;
        try
        {
            var spine = FindSpine(bg, p);
            if (spine == null) return;
            // Silencing runs before the stage is applied, so the box handlers it disconnects
            // cannot react to the skin swap or to later clicks.
            int silenced = SilenceSkinHandlers(bg, p);
            InstallClickCatcher(bg, p);
            ApplyStage(spine, p, p.Stage, replayIdle: true);
            ModEntry.Log.Info($"char-select toggle attached ({p.Name}, stage {p.Stage}/{p.MaxStage}, silenced {silenced} skin handler(s)).");
        }
        catch (Exception e)
        {
            // Any exception marks the profile dead, and every later Attach returns at once for the
            // rest of the session.
            p.Dead = true;
            ModEntry.Log.Error($"char-select toggle ({p.Name}) failed, disabled: {e}");
        }
    }

    private static Node? FindSpine(Control bg, CsProfile p)
    {
        var spine = ResolveSpine(bg);                       // resolve by class name
        if (spine == null)
        {
            ModEntry.Log.Info($"char-select ({p.Name}): no SpineSprite found — feature off.");
            return null;
        }
        var data = spine.Get("skeleton_data_res").AsGodotObject() as Resource;
        if (data == null) return null;
        if (PageSizeOf(data) is not var (w, h)) return null;
        // The skin is matched only by the size of atlas page 0. Any other skin with the same page
        // size would pass this check.
        if (w != p.PageW || h != p.PageH)
        {
            // Only the atlas page size tells the installed skin from another one.
            ModEntry.Log.Info($"char-select ({p.Name}): atlas page {w}x{h} != {p.PageW}x{p.PageH} — 没装对应皮肤，切换功能不启用。");
            return null;
        }
        // The first matching skeleton data is kept as stage 1 and is never overwritten, so later
        // attaches after a stage change still restore the original data.
        p.Set.Pristine ??= data;
        return spine;
    }

    /// <summary>First SpineSprite-classed node under root (depth-first).</summary>
    internal static Node? ResolveSpine(Node root)
    {
        foreach (var child in root.GetChildren())
        {
            if (child is Node2D n && n.GetClass() == "SpineSprite" && GodotObject.IsInstanceValid(n)) return n;
            var deeper = ResolveSpine(child);
            if (deeper != null) return deeper;
        }
        return null;
    }

    internal static (int W, int H)? PageSizeOf(Resource skeletonData)
    {
        var atlas = skeletonData.Get("atlas_res").AsGodotObject() as Resource;
        if (atlas == null) return null;
        var textures = atlas.Get("textures");
        if (textures.VariantType != Variant.Type.Array || textures.AsGodotArray().Count < 1) return null;
        var tex = textures.AsGodotArray()[0].As<Texture2D>();
        return tex == null ? null : (tex.GetWidth(), tex.GetHeight());
    }

    /// <summary>Our toggle REPLACES the game's Touch_Box interactions: every
    /// GuiInput / MouseExited handler on the touch boxes is disconnected. The
    /// boxes themselves stay (hover cursor + hit-test).</summary>
    private static int SilenceSkinHandlers(Control bg, CsProfile p)
    {
        int removed = 0;
        foreach (var boxName in p.TouchBoxNames)
        {
            var box = bg.GetNodeOrNull(boxName) as Control;
            if (box == null) continue;
            foreach (var signalName in new[] { Control.SignalName.GuiInput, Control.SignalName.MouseExited })
            {
                foreach (var conn in box.GetSignalConnectionList(signalName))
                {
                    try
                    {
                        // Each connection is disconnected on its own. If one fails, it is skipped
                        // and not counted, and the remaining connections are still handled.
                        box.Disconnect(signalName, conn["callable"].AsCallable());
                        removed++;
                    }
                    catch { }
                }
            }
        }
        return removed;
    }

    // ---- input polling -----------------------------------------------------

    private static void InstallClickCatcher(Control bg, CsProfile p)
    {
        if (bg.GetNodeOrNull<Control>(OverlayName) is not { } overlay)
        {
            overlay = new Control { Name = OverlayName, MouseFilter = Control.MouseFilterEnum.Stop };
            overlay.SetAnchorsPreset(Control.LayoutPreset.FullRect);
            bg.AddChild(overlay);
        }
        // Moving the overlay to the last child is repeated on every Attach, even when it already
        // exists. Children added to bg after the first attach would otherwise draw above it and
        // take the hover the poller checks for.
        bg.MoveChild(overlay, bg.GetChildCount() - 1);
        InstallClickPoller(bg, p);
    }

    private static void InstallClickPoller(Control bg, CsProfile p)
    {
        // One poller per bg node. A second Attach on the same bg reuses the existing timer, and
        // its closure keeps the profile it was first created with.
        if (bg.HasNode(PollerName)) return;
        var timer = new Timer
        {
            Name = PollerName,
            WaitTime = 0.05, // 20 Hz
            OneShot = false,
            Autostart = true,
            ProcessCallback = Timer.TimerProcessCallback.Idle,
            ProcessMode = Node.ProcessModeEnum.Always,
        };
        bg.AddChild(timer);
        timer.Timeout += () =>
        {
            try
            {
                if (!GodotObject.IsInstanceValid(bg)) return;
                // The spine is looked up again on each tick rather than captured, so a replaced or
                // freed SpineSprite never receives the animation or skin.
                var spine = ResolveSpine(bg);
                if (spine == null) return;
                var viewport = bg.GetViewport();
                if (viewport == null) return;
                bool pressed = Input.IsMouseButtonPressed(MouseButton.Left);
                // Rising-edge detection: only a press whose previous 50 ms sample was up counts,
                // so holding the button fires once. WasPressed is updated before the hover check,
                // so a press that starts off the catcher is still remembered and never turns into
                // a click later.
                bool edge = pressed && !p.WasPressed;
                p.WasPressed = pressed;
                if (!edge) return;
                // only ours, only while the catcher owns the topmost hit — never
                // mint a click the game's own controls are meant to receive
                if (viewport.GuiGetHoveredControl() is not { } hovered
                    || hovered.Name.ToString() != OverlayName) return;
                HandleClick(bg, p, spine, bg.GetGlobalMousePosition());
            }
            catch (Exception e)
            {
                ModEntry.Log.Error($"char-select poll ({p.Name}) failed: {e}");
            }
        };
        timer.Start();
        ModEntry.Log.Info($"char-select ({p.Name}): catcher + poller installed.");
    }

    private static void HandleClick(Control bg, CsProfile p, Node spine, Vector2 pos)
    {
        // Touch boxes are tested in array order, and the first visible box containing the point
        // wins. TouchAnims must be at least as long as TouchBoxNames, because the same index is
        // used for both.
        for (int i = 0; i < p.TouchBoxNames.Length; i++)
        {
            if (bg.GetNodeOrNull<Control>(p.TouchBoxNames[i]) is { } box
                && box.IsVisibleInTree()
                && box.GetGlobalRect().HasPoint(pos))
            {
                // body-part interaction animation
                PlayAnim(spine, p.TouchAnims[i], false, thenIdle: p.IdleAnim);
                ModEntry.Log.Info($"char-select: {p.TouchBoxNames[i]} → {p.TouchAnims[i]}.");
                return;
            }
        }
        // background click: step to the next stage, wrapping back to 1
        int next = p.Stage >= p.MaxStage ? 1 : p.Stage + 1;
        if (ApplyStage(spine, p, next, replayIdle: true))
        {
            p.Stage = next;
            ModEntry.Log.Info($"char-select ({p.Name}): stage → {next}/{p.MaxStage}.");
        }
    }

    private static void PlayAnim(Node spine, string anim, bool loop, string? thenIdle)
    {
        try
        {
            using var s = new MegaScope(spine);
            var access = new SpineAnimationAccess((MegaSprite)s);
            access.SetAnimation(anim, loop, 0);
            // The idle animation is queued after the touch animation with looping on, so the
            // character falls back to idle when the touch animation ends.
            if (thenIdle != null) access.AddAnimation(thenIdle, 0f, true, 0);
        }
        catch (Exception e) { ModEntry.Log.Error($"char-select anim '{anim}' failed: {e.Message}"); }
    }

    private static bool ApplyStage(Node spine, CsProfile p, int stage, bool replayIdle)
    {
        if (!GodotObject.IsInstanceValid(spine) || p.Set.Pristine == null) return false;
        // Stage 1 restores the captured pristine resource; later stages load
        // the wear set's stage data.
        var target = stage <= 1 ? p.Set.Pristine : BattleWear.GetStageData(p.Set, stage, $"char-select/{p.Name}");
        if (target == null) return false;
        spine.Set("skeleton_data_res", target);
        if (replayIdle) PlayAnim(spine, p.IdleAnim, loop: true, thenIdle: null);
        return true;
    }

    internal static readonly CsProfile Regent = new()
    {
        Name = "regent",
        PageW = 4096, PageH = 4096,
        MaxStage = 3,
        IdleAnim = "Idle",
        TouchBoxNames = new[] { "Touch_Box_01", "Touch_Box_02", "Touch_Box_03" },
        TouchAnims = new[] { "Touch_Body", "Touch_Foot", "Touch_Head" },
        Set = new WearSet { PathBase = "battlewear/regent", Prefix = "cs_stage", PageW = 4096, PageH = 4096 },
    };

    internal static readonly CsProfile Defect = new()
    {
        Name = "defect",
        PageW = 2563, PageH = 1203,
        MaxStage = 2,
        IdleAnim = "animation",
        Set = new WearSet { PathBase = "battlewear/defect", Prefix = "cs_stage", PageW = 2563, PageH = 1203 },
    };
}

[HarmonyPatch(typeof(NRegentCharacterSelectBg), "_Ready")]
internal static class CharSelectToggle
{
    [HarmonyPrepare]
    private static bool Prepare() => BattleWear.OwnsCharacter("regent");

    [HarmonyPostfix]
    private static void Postfix(NRegentCharacterSelectBg __instance)
    {
        ModEntry.TryNeutralizeMesugakiGlobalTouchHook();
        CharSelectCore.Attach(__instance, CharSelectCore.Regent);
    }
}

[HarmonyPatch(typeof(NCharacterSelectScreen), nameof(NCharacterSelectScreen.SelectCharacter))]
internal static class DefectCharSelectToggle
{
    [HarmonyPrepare]
    private static bool Prepare() => BattleWear.OwnsCharacter("defect");

    [HarmonyPostfix]
    private static void Postfix(NCharacterSelectScreen __instance, CharacterModel? characterModel)
    {
        try
        {
            string? characterId = characterModel?.Id.Entry;
            // SelectCharacter fires for every character, and only the defect selection is handled.
            // The bg node name is built from the id as "defect_bg".
            if (characterId == null || !string.Equals(characterId, "defect", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var bg = __instance._bgContainer?.GetNodeOrNull<Control>($"{characterId}_bg");
            if (bg != null)
                CharSelectCore.Attach(bg, CharSelectCore.Defect);
        }
        catch (Exception e)
        {
            ModEntry.Log.Error($"defect char-select hook failed: {e}");
        }
    }
}

// ---- Entry ------------------------------------------------------------------

/// <summary>BattleWear initialiser.</summary>
[ModInitializer("Initialize")]
public static class ModEntry
{
    public static readonly string ModId = Assembly.GetExecutingAssembly().GetName().Name ?? "BattleWear";

    public static readonly Logger Log = new(ModId, LogType.Generic);

    private static bool _hookNeutralized;

    public static void Initialize()
    {
        try
        {
            new Harmony(ModId).PatchAll(Assembly.GetExecutingAssembly());
            Log.Info($"[{ModId}] initialized — battle-wear driver armed; skins: {BattleWear.DescribeSkins()}.");
        }
        catch (Exception e)
        {
            Log.Error($"[{ModId}] initialize failed: {e}");
        }
    }

    /// <summary>Disables the Mesugaki mod's GlobalTouchHook, if that mod is loaded,
    /// by prefixing every patchable void method of the hook type and its nested
    /// types with a skip prefix. Safe no-op when Mesugaki is absent.</summary>
    internal static void TryNeutralizeMesugakiGlobalTouchHook()
    {
        if (_hookNeutralized) return;
        try
        {
            var mesugaki = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "Mesugaki");
            // The flag is left unset here, so each later Regent char-select ready checks again for
            // the other mod's assembly.
            if (mesugaki == null) return; // not loaded yet — retry next pass
            var hookType = mesugaki.GetType("Mesugaki.Core.GlobalTouchHook");
            if (hookType == null)
            {
                // From this point the flag is set on every path, including the catch below, so
                // patching is attempted at most once after the assembly is found.
                _hookNeutralized = true; // assembly present but different version — nothing to do
                Log.Info("Mesugaki.Core.GlobalTouchHook not found — skin version differs, nothing to neutralize.");
                return;
            }
            // A separate Harmony id keeps these patches apart from the ones applied by PatchAll.
            var harmony = new Harmony(ModId + ".mesugaki");
            var prefix = new HarmonyMethod(typeof(ModEntry), nameof(SkipGlobalTouchHookMethod));
            int patched = 0;
            // Nested types (closures / async bodies) are covered too;
            // abstract / generic / non-void / special-name methods are skipped.
            static int TryPatchVoid(Harmony harmony, MethodInfo m, HarmonyMethod prefix)
            {
                // A prefix that returns false replaces only a void body. Abstract methods, generic
                // definitions and special-name members such as accessors are left unpatched, and
                // patch failures count as 0.
                if (m.IsAbstract || m.ContainsGenericParameters || m.ReturnType != typeof(void)
                    || m.IsSpecialName) return 0;
                try { harmony.Patch(m, prefix: prefix); return 1; }
                catch { return 0; }
            }
            foreach (var m in hookType.GetMethods(
                BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance
                | BindingFlags.Public | BindingFlags.NonPublic))
                patched += TryPatchVoid(harmony, m, prefix);
            // Only direct nested types are scanned, which covers the compiler-generated closure
            // and state-machine classes. Types nested deeper than one level are not patched.
            foreach (var nested in hookType.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                foreach (var m in nested.GetMethods(
                    BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance
                    | BindingFlags.Public | BindingFlags.NonPublic))
                    patched += TryPatchVoid(harmony, m, prefix);
            _hookNeutralized = true;
            Log.Info($"Mesugaki GlobalTouchHook neutralized: {patched} method(s) patched (incl. lambda closures) — CharSelectToggle has full control.");
        }
        catch (Exception e)
        {
            _hookNeutralized = true; // don't retry forever
            Log.Error("failed to neutralize Mesugaki GlobalTouchHook: " + e.Message);
        }
    }

    /// <summary>Harmony skip prefix (void target) for the Mesugaki hook.</summary>
    public static bool SkipGlobalTouchHookMethod() => false;
}
