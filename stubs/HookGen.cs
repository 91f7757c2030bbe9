// Replacement, over Harmony, for MonoMod's generated On. and IL. hook events and their manager.
using HarmonyLib;
using MonoMod.Cil;
using RoR2;
using System.Reflection;
using System.Runtime.CompilerServices;
using MonoMod.RuntimeDetour.HookGen;
using static MonoMod.RuntimeDetour.HookGen.HookEndpointManager;
using Game = EntityStates.FalseSon;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static Harmony harmony = new("HookGen");
        static Dictionary<MethodBase, Delegate> hooks = new(), manipulators = new();
        // Set while a hook runs, so that its orig's call runs the original body.
        [ThreadStatic] static MethodBase passing;

        /// <summary>
        /// Each Add replaces the method's single hook, unlike MonoMod, where several hooks on one
        /// method stack.
        /// </summary>
        public static void Add(MethodBase method, Delegate hook) => Apply(method, hooks, hook);
        /// <summary>
        /// Drops whatever hook the method has, not only the given delegate, unlike MonoMod, which
        /// removes just that one.
        /// </summary>
        public static void Remove(MethodBase method, Delegate hook) => Apply(method, hooks, null);
        public static void Modify(MethodBase method, Delegate callback) => Apply(method, manipulators, Delegate.Combine(manipulators.GetValueOrDefault(method), callback));
        public static void Unmodify(MethodBase method, Delegate callback) => Apply(method, manipulators, Delegate.Remove(manipulators[method], callback));

        static void Apply(MethodBase method, Dictionary<MethodBase, Delegate> map, Delegate value)
        {
            map[method] = value;
            harmony.Unpatch(method, HarmonyPatchType.All, harmony.Id);
            var prefix = ((MethodInfo)method).ReturnType == typeof(void) ? nameof(PrefixVoid) : nameof(Prefix);
            harmony.Patch(method, hooks.GetValueOrDefault(method) is null ? null : new HarmonyMethod(typeof(HookEndpointManager), prefix),
                transpiler: manipulators.GetValueOrDefault(method) is null ? null : new HarmonyMethod(typeof(HookEndpointManager), nameof(Transpiler)));
        }

        static object voidResult;
        static bool PrefixVoid(MethodBase __originalMethod, object __instance, object[] __args) => Prefix(__originalMethod, __instance, __args, ref voidResult);

        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (passing == __originalMethod)
            {
                passing = null;
                return true;
            }
            var hook = hooks[__originalMethod];
            passing = __originalMethod;
            __result = hook.DynamicInvoke([Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, (MethodInfo)__originalMethod), __instance, .. __args]);
            passing = null;
            return false;
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            var il = new ILContext(instructions);
            ((ILContext.Manipulator)manipulators[__originalMethod])(il);
            return il.ToCodeInstructions();
        }
    }

    public abstract class GeneratedHooks<T>
    {
        // An event's game method, less any overload suffix.
        protected static MethodBase Method([CallerMemberName] string name = null) => typeof(T).GetMethod(name.Split('_')[0]);
    }
}

namespace On.EntityStates.FalseSon
{
    public class ClubGroundSlam : GeneratedHooks<Game.ClubGroundSlam>
    {
        public delegate void orig_OnEnter(Game.ClubGroundSlam self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Game.ClubGroundSlam self);
        public delegate BlastAttack.Result orig_DetonateAuthority(Game.ClubGroundSlam self);
        public delegate BlastAttack.Result hook_DetonateAuthority(orig_DetonateAuthority orig, Game.ClubGroundSlam self);
        public static event hook_OnEnter OnEnter { add => Add(Method(), value); remove => Remove(Method(), value); }
        public static event hook_DetonateAuthority DetonateAuthority { add => Add(Method(), value); remove => Remove(Method(), value); }
    }

    public class LaserFatherCharged : GeneratedHooks<Game.LaserFatherCharged>
    {
        public delegate void orig_OnEnter(Game.LaserFatherCharged self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Game.LaserFatherCharged self);
        public static event hook_OnEnter OnEnter { add => Add(Method(), value); remove => Remove(Method(), value); }
    }
}

namespace IL.EntityStates.FalseSon
{
    public class LaserFatherBurstPrep : GeneratedHooks<Game.LaserFatherBurstPrep>
    {
        public static event ILContext.Manipulator OnEnter { add => Modify(Method(), value); remove => Unmodify(Method(), value); }
    }

    public class LaserFatherCharged : GeneratedHooks<Game.LaserFatherCharged>
    {
        public static event ILContext.Manipulator OnEnter { add => Modify(Method(), value); remove => Unmodify(Method(), value); }
        public static event ILContext.Manipulator FixedUpdate { add => Modify(Method(), value); remove => Unmodify(Method(), value); }
    }
}

namespace IL.RoR2
{
    public class CleanseSystem : GeneratedHooks<global::RoR2.CleanseSystem>
    {
        public static event ILContext.Manipulator CleanseBodyServer_CharacterBody_refCleanseArgs { add => Modify(Method(), value); remove => Unmodify(Method(), value); }
    }
}
