// The stand-in host: loads the plug-in through the chainloader, then plays each hooked state once.
using EntityStates.FalseSon;
using RoR2;
using UnityEngine;

// AddComponent runs each BepInPlugin type's public Awake at once, so anything the plug-in hooks
// there is in place before the states below run.
BepInEx.Bootstrap.Chainloader.Load(AppContext.BaseDirectory + "FalseSonFix.dll");
// Unhooked, OnEnter would copy 0.3 and DetonateAuthority would halve it to 0.15, so the printed
// values show what the plug-in changes.
ClubGroundSlam.blastProcCoefficient = 0.3f;
var slam = new ClubGroundSlam();
slam.OnEnter();
Console.WriteLine($"Slam, proc coefficient 0.3: {ClubGroundSlam.blastProcCoefficient} after OnEnter, {slam.DetonateAuthority()}, {ClubGroundSlam.blastProcCoefficient} after DetonateAuthority");
var skill = new GenericSkill { maxStock = 3, rechargeStopwatch = 1, finalRechargeInterval = 4 };
new LaserFatherBurstPrep { secondary = skill, secondaryRefillPercentage = 0.5f }.OnEnter();
Console.WriteLine($"Burst prep, secondary 0 of 3, stopwatch 1 of 4: {skill.stock}, stopwatch {skill.rechargeStopwatch}");
var body = new GameObject("BrotherBody").AddComponent<CharacterBody>();
// Aims straight down from height 2, so the stub's ground raycast hits at (0, 0, 5).
body.aimRay = new(new(0, 2, 5), new(0, -1, 0));
var laser = new LaserFatherCharged { characterBody = body };
laser.OnEnter();
foreach (bool sprinting in new[] { false, true })
{
    body.isSprinting = sprinting;
    laser.FixedUpdate();
    laser.laserEffect.SendMessage("LateUpdate");
    Console.WriteLine($"Laser, sprinting {sprinting}: at {laser.laserEffect.transform.position}, end at {laser.laserEffectEnd.transform.position}");
}
// Unhooked, the stub cleanse removes both debuffs, lunarruin and bleed, and leaves armor; the
// body's name starts with Brother.
body.buffs.AddRange([DLC2Content.Buffs.lunarruin, new() { name = "bleed", isDebuff = true }, new() { name = "armor" }]);
var cleanseArgs = new CleanseSystem.CleanseArgs();
CleanseSystem.CleanseBodyServer(body, ref cleanseArgs);
Console.WriteLine($"Cleanse, Brother with lunarruin, bleed, armor: {string.Join(", ", body.buffs.Select(b => b.name))} left");
