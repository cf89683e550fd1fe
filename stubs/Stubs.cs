// Stand-ins for Risk of Rain 2 on Unity, BepInEx, RiskyMod and MonoMod's IL hooks (made with Harmony).
using HarmonyLib;
using MonoMod.Cil;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the game, Unity, BepInEx, RiskyMod and MonoMod: each subscription to the IL event
    /// re-patches the dash's FixedUpdate with Harmony, so its transpiler runs every manipulator
    /// added so far.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// Only null gives false here; in Unity a destroyed object also converts to false.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;
    }

    public class MonoBehaviour : Object { }

    public class Collider : Object
    {
        public T GetComponent<T>() where T : class => this as T;
    }

    public static class Physics
    {
        public static List<Collider> scene = new List<Collider>();

        /// <summary>
        /// Takes no position or radius, unlike Unity's OverlapSphere, and returns every collider in
        /// the scene.
        /// </summary>
        public static Collider[] OverlapSphere() => scene.ToArray();
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}

namespace RoR2
{
    public enum TeamIndex { Player, Monster }

    public class HealthComponent : MonoBehaviour { }

    public class HurtBox : Collider
    {
        public HealthComponent healthComponent = new HealthComponent();
        public TeamIndex teamIndex;
    }

    public static class FriendlyFireManager
    {
        public enum FriendlyFireMode { Off, FriendlyFire, FreeForAll }

        public static FriendlyFireMode friendlyFireMode;
    }
}

namespace EntityStates.Merc
{
    public class EvisDash
    {
        public HurtBox body, target;

        public HealthComponent healthComponent => body.healthComponent;

        public TeamIndex GetTeam() => body.teamIndex;

        public void FixedUpdate()
        {
            target = Physics.OverlapSphere().Select(c => c.GetComponent<HurtBox>()).FirstOrDefault(h => h && h.healthComponent != healthComponent);
        }
    }
}

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { SoftDependency = 2 }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, object> PluginInfos = new Dictionary<string, object>();
    }
}

namespace RiskyMod.Survivors
{
    public static class SurvivorsCore
    {
        public static bool enabled = true;
    }
}

namespace RiskyMod.Survivors.Merc
{
    public static class MercCore
    {
        public static bool enabled = true, evisTargetingFix = true;
    }
}

namespace MonoMod.Cil
{
    public enum MoveType { Before, After }

    public class ILContext : List<CodeInstruction>
    {
        public delegate void Manipulator(ILContext il);

        public ILContext(IEnumerable<CodeInstruction> instructions) : base(instructions) { }
    }

    public class ILCursor
    {
        private readonly ILContext il;
        private int index;

        public ILCursor(ILContext il) => this.il = il;

        public bool TryGotoNext(MoveType moveType, Predicate<CodeInstruction> match)
        {
            int found = il.FindIndex(index, match);
            if (found < 0)
            {
                return false;
            }
            index = moveType == MoveType.After ? found + 1 : found;
            return true;
        }

        public void Emit(Mono.Cecil.Cil.OpCode opCode)
        {
            il.Insert(index++, new CodeInstruction((OpCode)typeof(OpCodes).GetField(opCode.Code.ToString()).GetValue(null)));
        }

        public void EmitDelegate<T>(T cb) where T : Delegate
        {
            il.Insert(index++, CodeInstruction.CallClosure(cb));
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchCall(this CodeInstruction x, Type type, string name)
        {
            return x.operand is MethodBase method && method.DeclaringType == type && method.Name == name;
        }
    }
}

namespace IL.EntityStates.Merc
{
    public static class EvisDash
    {
        private static readonly Harmony harmony = new Harmony("IL.EntityStates.Merc.EvisDash");
        private static ILContext.Manipulator chain;

        public static event ILContext.Manipulator FixedUpdate
        {
            add
            {
                chain += value;
                harmony.UnpatchAll(harmony.Id);
                harmony.Patch(typeof(global::EntityStates.Merc.EvisDash).GetMethod("FixedUpdate"), transpiler: new HarmonyMethod(typeof(EvisDash), nameof(Transpiler)));
            }
            // Removing does nothing here, unlike MonoMod's IL hooks, which take the manipulator
            // back out.
            remove { }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            ILContext il = new ILContext(instructions);
            chain(il);
            return il;
        }
    }
}
