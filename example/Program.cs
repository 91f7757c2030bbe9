/*
 * The stand-in host: loads the plug-in through the chainloader, then plays each hooked state once
 * on a stand-in body and prints what came back.
 */
using BepInEx.Bootstrap;
using EntityStates.FalseSon;
using RoR2;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

Chainloader.Load(Path.Combine(AppContext.BaseDirectory, "FalseSonFix.dll"));

ClubGroundSlam.blastProcCoefficient = 0.3f;
var slam = new ClubGroundSlam();
slam.OnEnter();
Console.WriteLine($"Slam: blastProcCoefficient 0.3 before, {ClubGroundSlam.blastProcCoefficient} after OnEnter");
var blast = slam.DetonateAuthority();
Console.WriteLine($"Slam: {blast.hitCount} hit, blastProcCoefficient {ClubGroundSlam.blastProcCoefficient} after DetonateAuthority");

foreach (int stock in new[] { 0, 2 })
{
    var skill = new GenericSkill { stock = stock, maxStock = 3, rechargeStopwatch = 1, finalRechargeInterval = 4 };
    Console.Write($"Burst prep: secondary stock {skill.stock} of 3, stopwatch {skill.rechargeStopwatch} -> ");
    new LaserFatherBurstPrep { skillLocator = new SkillLocator { secondary = skill }, secondaryRefillPercentage = 0.5f }.OnEnter();
    Console.WriteLine($"stock {skill.stock}, stopwatch {skill.rechargeStopwatch}");
}

var body = new GameObject("BrotherBody").AddComponent<CharacterBody>();
body.aimRay = new Ray(new Vector3(0, 2, 0), new Vector3(0, -1, 1));
var laser = new LaserFatherCharged { characterBody = body };
laser.laserOriginTransformStanding.position = new Vector3(0, 1, 0);
laser.laserOriginTransformSprinting.position = new Vector3(0, 1, 1);
laser.OnEnter();
foreach (bool sprinting in new[] { false, true })
{
    body.isSprinting = sprinting;
    laser.FixedUpdate();
    laser.laserEffect.SendMessage("LateUpdate");
    Console.WriteLine($"Laser frame, {(sprinting ? "sprinting" : "standing")}: effect at {laser.laserEffect.transform.position}, end at {laser.laserEffectEnd.transform.position}");
}
laser.OnExit();

body.buffs.AddRange([DLC2Content.Buffs.lunarruin, new BuffDef { name = "bleed", isDebuff = true }, new BuffDef { name = "armor" }]);
Console.Write($"Cleanse of a Brother: {string.Join(", ", body.buffs.Select(b => b.name))} -> ");
var cleanseArgs = new CleanseSystem.CleanseArgs();
CleanseSystem.CleanseBodyServer(body, ref cleanseArgs);
Console.WriteLine(string.Join(", ", body.buffs.Select(b => b.name)));
