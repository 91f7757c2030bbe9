/*
 * Replacement for MonoMod's generated On. and IL. hook events and their endpoint manager: an On hook
 * is a Harmony prefix calling the hook with an orig that runs the original body, an IL hook a transpiler.
 */
using HarmonyLib;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;
using System.Reflection;
using Game = EntityStates.FalseSon;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static Harmony harmony = new("HookGen");
        static Dictionary<MethodBase, Delegate> hooks = new(), manipulators = new();
        // The method whose hook is running: orig calls it, and its prefix then lets the original body run.
        [ThreadStatic] static MethodBase passing;

        public static void Add(MethodBase method, Delegate hook) => Apply(method, hooks[method] = hook);
        public static void Remove(MethodBase method, Delegate hook) => Apply(method, hooks.Remove(method));
        public static void Modify(MethodBase method, Delegate callback) => Apply(method, manipulators[method] = Delegate.Combine(manipulators.GetValueOrDefault(method), callback));
        public static void Unmodify(MethodBase method, Delegate callback) => Apply(method, manipulators[method] = Delegate.Remove(manipulators[method], callback));

        static void Apply(MethodBase method, object change)
        {
            harmony.Unpatch(method, HarmonyPatchType.All, harmony.Id);
            var prefix = ((MethodInfo)method).ReturnType == typeof(void) ? nameof(PrefixVoid) : nameof(Prefix);
            harmony.Patch(method, hooks.ContainsKey(method) ? new HarmonyMethod(typeof(HookEndpointManager), prefix) : null,
                transpiler: manipulators.GetValueOrDefault(method) is null ? null : new HarmonyMethod(typeof(HookEndpointManager), nameof(Transpiler)));
        }

        static bool PrefixVoid(MethodBase __originalMethod, object __instance, object[] __args)
        {
            object result = null;
            return Prefix(__originalMethod, __instance, __args, ref result);
        }

        // A passed-through call leaves __result as Harmony gave it, a boxed default for a struct.
        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (passing == __originalMethod)
            {
                passing = null;
                return true;
            }
            var hook = hooks[__originalMethod];
            var orig = Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, (MethodInfo)__originalMethod);
            passing = __originalMethod;
            try
            {
                __result = hook.DynamicInvoke([orig, .. __originalMethod.IsStatic ? __args : [__instance, .. __args]]);
            }
            finally
            {
                passing = null;
            }
            return false;
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            var il = new ILContext(instructions);
            ((ILContext.Manipulator)manipulators[__originalMethod])(il);
            return il.ToCodeInstructions();
        }
    }
}

namespace On.EntityStates.FalseSon
{
    public static class ClubGroundSlam
    {
        public delegate void orig_OnEnter(Game.ClubGroundSlam self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Game.ClubGroundSlam self);
        public delegate global::RoR2.BlastAttack.Result orig_DetonateAuthority(Game.ClubGroundSlam self);
        public delegate global::RoR2.BlastAttack.Result hook_DetonateAuthority(orig_DetonateAuthority orig, Game.ClubGroundSlam self);
        static MethodBase Method(string name) => typeof(Game.ClubGroundSlam).GetMethod(name);

        public static event hook_OnEnter OnEnter { add => HookEndpointManager.Add(Method(nameof(OnEnter)), value); remove => HookEndpointManager.Remove(Method(nameof(OnEnter)), value); }
        public static event hook_DetonateAuthority DetonateAuthority { add => HookEndpointManager.Add(Method(nameof(DetonateAuthority)), value); remove => HookEndpointManager.Remove(Method(nameof(DetonateAuthority)), value); }
    }

    public static class LaserFatherCharged
    {
        public delegate void orig_OnEnter(Game.LaserFatherCharged self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Game.LaserFatherCharged self);
        static MethodBase Method(string name) => typeof(Game.LaserFatherCharged).GetMethod(name);

        public static event hook_OnEnter OnEnter { add => HookEndpointManager.Add(Method(nameof(OnEnter)), value); remove => HookEndpointManager.Remove(Method(nameof(OnEnter)), value); }
    }
}

namespace IL.EntityStates.FalseSon
{
    public static class LaserFatherBurstPrep
    {
        static MethodBase Method(string name) => typeof(Game.LaserFatherBurstPrep).GetMethod(name);

        public static event ILContext.Manipulator OnEnter { add => HookEndpointManager.Modify(Method(nameof(OnEnter)), value); remove => HookEndpointManager.Unmodify(Method(nameof(OnEnter)), value); }
    }

    public static class LaserFatherCharged
    {
        static MethodBase Method(string name) => typeof(Game.LaserFatherCharged).GetMethod(name);

        public static event ILContext.Manipulator OnEnter { add => HookEndpointManager.Modify(Method(nameof(OnEnter)), value); remove => HookEndpointManager.Unmodify(Method(nameof(OnEnter)), value); }
        public static event ILContext.Manipulator FixedUpdate { add => HookEndpointManager.Modify(Method(nameof(FixedUpdate)), value); remove => HookEndpointManager.Unmodify(Method(nameof(FixedUpdate)), value); }
    }
}

namespace IL.RoR2
{
    public static class CleanseSystem
    {
        static MethodBase Method(string name) => typeof(global::RoR2.CleanseSystem).GetMethod(name);

        public static event ILContext.Manipulator CleanseBodyServer_CharacterBody_refCleanseArgs { add => HookEndpointManager.Modify(Method("CleanseBodyServer"), value); remove => HookEndpointManager.Unmodify(Method("CleanseBodyServer"), value); }
    }
}
