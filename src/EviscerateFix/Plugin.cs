using BepInEx;
using EntityStates.Merc;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API.Utils;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EviscerateFix
{
    // This attribute is required, and lists metadata for your plugin.
    [BepInDependency("com.RiskyLives.RiskyMod", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin("com.Torrovio.EviscerateFix", "EviscerateFix", "1.0.0")]

    // This is the main declaration of our plugin class.
    // BepInEx searches for all classes inheriting from BaseUnityPlugin to initialize on startup.
    // BaseUnityPlugin itself inherits from MonoBehaviour,
    // so you can use this as a reference for what you can declare and use in your plugin class: https://docs.unity3d.com/ScriptReference/MonoBehaviour.html
    public class EviscerateFix : BaseUnityPlugin
    {
        // The Awake() method is run at the very start when the game is initialized.
        public void Awake()
        {
            bool runThis = true;

            // RiskyMod types are touched only when that mod is loaded, since the soft dependency
            // means it may be absent.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.RiskyLives.RiskyMod"))
            {
                runThis = !RiskyModAppliedFix();
            }

            if (!runThis)
            {
                Debug.LogError("EviscerateFix: RiskyMod already applied fix. Code will not be run.");
                return;
            }

            IL.EntityStates.Merc.EvisDash.FixedUpdate += (il) =>
            {
                ILCursor c = new ILCursor(il);
                // MoveType.After leaves the cursor just past OverlapSphere, with its Collider[]
                // result on the stack for the delegate to replace.
                bool found = c.TryGotoNext(MoveType.After,
                    x => x.MatchCall(typeof(Physics), "OverlapSphere")
                    );
                if (found)
                {
                    // Pushes the EvisDash instance as the delegate's second argument.
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<System.Func<Collider[], EvisDash, Collider[]>>((colliders, self) =>
                    {
                        // Any friendly fire mode other than Off keeps every collider.
                        if (FriendlyFireManager.friendlyFireMode != FriendlyFireManager.FriendlyFireMode.Off)
                        {
                            return colliders;
                        }
                        else
                        {
                            List<Collider> collidersList = new List<Collider>();
                            foreach (Collider collider in colliders)
                            {
                                RoR2.HurtBox hurtBox = collider.GetComponent<RoR2.HurtBox>();
                                // Colliders without a HurtBox and the dasher's own hurtboxes are
                                // dropped, as are same-team ones below.
                                if (hurtBox && hurtBox.healthComponent != self.healthComponent)
                                {
                                    if (hurtBox.teamIndex != self.GetTeam())
                                    {
                                        collidersList.Add(collider);
                                    }
                                }
                            }
                            return collidersList.ToArray();
                        }
                    });
                }
                else
                {
                    // If the call is not found, FixedUpdate is left unmodified.
                    Debug.LogError("RiskyMod: Merc EvisDash IL Hook failed");
                }
            };
        }

        /// <summary>
        /// NoInlining keeps the RiskyMod references in this method, so they are resolved only when
        /// it is called, after the loaded check in Awake.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private bool RiskyModAppliedFix()
        {
            if (RiskyMod.Survivors.SurvivorsCore.enabled && RiskyMod.Survivors.Merc.MercCore.enabled && RiskyMod.Survivors.Merc.MercCore.evisTargetingFix)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
