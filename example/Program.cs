/*
 * Sets friendly fire from the first argument, marks RiskyMod as loaded when asked, and calls the
 * plugin's Awake. It then fills the scene with the dash's body and one collider per remaining
 * argument, and prints which one the dash strikes.
 */
#:project ../src/EviscerateFix/EviscerateFix.csproj
#:property PublishAot=false
// Plays BepInEx and the game: loads the plugin and runs one Eviscerate dash.
using EntityStates.Merc;
using RoR2;
using UnityEngine;

FriendlyFireManager.friendlyFireMode = Enum.Parse<FriendlyFireManager.FriendlyFireMode>(args[0]);
if (args.Contains("riskymod"))
{
    BepInEx.Bootstrap.Chainloader.PluginInfos["com.RiskyLives.RiskyMod"] = null;
}
new EviscerateFix.EviscerateFix().Awake();

EvisDash dash = new EvisDash { body = new HurtBox() };
Physics.scene.Add(dash.body);
foreach (string arg in args.Skip(1).Where(a => a != "riskymod"))
{
    Physics.scene.Add(Enum.TryParse(arg, out TeamIndex team) ? new HurtBox { teamIndex = team } : new Collider());
}
dash.FixedUpdate();
// The body was added first at index 0, so the colliders from the arguments are numbered from 1.
Console.WriteLine(dash.target ? $"Eviscerate strikes collider {Physics.scene.IndexOf(dash.target)}" : "Eviscerate strikes nothing");
