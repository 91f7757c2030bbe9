/*
 * Rebalances the False Son's abilities by hooking game states once in Awake. The slam hooks pin a
 * shared static proc coefficient to 1. The burst-prep hook swaps a stock grant for a fractional
 * refill. The laser hooks stop the original code from parenting and updating the laser effect, and
 * a per-frame component calling UpdateLaser places it instead. The cleanse hook reads the config
 * flag every time a body is cleansed.
 */
using BepInEx;
using EntityStates.FalseSon;

using MonoMod.Cil;
using RoR2;
using System;
using System.Reflection;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using Cecil = Mono.Cecil;

namespace FalseSonFix
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class Main : BaseUnityPlugin
    {
        public const string ModGUID = "com.eldelin.FalseSonFixes";
        public const string ModName = "FalseSonFixes";
        public const string ModVersion = "2.0.0";
        /// <summary>
        /// Read inside the cleanse delegate on every call, defaulting to false, so a changed value
        /// takes effect without re-hooking.
        /// </summary>
        static ConfigEntry<bool> ruin;
        public void Awake()
        {
            // Comes first so that the patch-failure messages logged by the hooks below have a
            // source.
            Log.Init(Logger);
            ruin = Config.Bind<bool>("main", "does mithrix cleanse ruin",false);
            On.EntityStates.FalseSon.ClubGroundSlam.OnEnter += ClubGroundSlam_OnEnter;
            On.EntityStates.FalseSon.ClubGroundSlam.DetonateAuthority += ClubGroundSlam_DetonateAuthority;
            IL.EntityStates.FalseSon.LaserFatherBurstPrep.OnEnter += LaserFatherBurstPrep_OnEnter;
            IL.EntityStates.FalseSon.LaserFatherCharged.OnEnter += LaserFatherCharged_OnEnter;
            IL.EntityStates.FalseSon.LaserFatherCharged.FixedUpdate += LaserFatherCharged_FixedUpdate;
            On.EntityStates.FalseSon.LaserFatherCharged.OnEnter += LaserFatherCharged_OnEnter_AttachUpdater;
            
            IL.RoR2.CleanseSystem.CleanseBodyServer_CharacterBody_refCleanseArgs += CleanseSystem_CleanseBodyServer_CharacterBody_refCleanseArgs;
        }

        private void LaserFatherCharged_OnEnter_AttachUpdater(On.EntityStates.FalseSon.LaserFatherCharged.orig_OnEnter orig, LaserFatherCharged self)
        {
            // The original runs first so laserEffect is assigned before the updater is attached to
            // it, and the updater is destroyed along with that effect.
            orig(self);
            self.laserEffect.AddComponent<LaserFatherEndpointUpdater>().laser = self;
        }

        /// <summary>
        /// Lives on the laser effect and realigns it every frame. LateUpdate runs after the frame's
        /// Update calls.
        /// </summary>
        class LaserFatherEndpointUpdater : MonoBehaviour
        {
            public LaserFatherCharged laser;
            public void LateUpdate()
            {
                // A cleared reference removes the whole effect object, not just this component.
                if(laser is null)
                {
                    Destroy(gameObject);
                }
                else
                {
                    UpdateLaser(laser);
                }
            }
        }

        /// <summary>
        /// Neutralises the original tick's use of laserEffect so that it no longer repositions the
        /// effect the updater now controls.
        /// </summary>
        private void LaserFatherCharged_FixedUpdate(ILContext il)
        {
            var c = new ILCursor(il);
            if(c.TryGotoNext(MoveType.After,
                x => x.MatchLdfld<LaserFatherCharged>(nameof(LaserFatherCharged.laserEffect))
                ))
            {
                // Steps past the instruction consuming the field, then drops its result and pushes
                // 0, so the following code always sees false.
                c.Index++;
                c.Emit(Cecil.Cil.OpCodes.Pop);
                c.Emit(Cecil.Cil.OpCodes.Ldc_I4_0);
            }
            else
            {
                Log.Error("ltof 3");
            }
        }

        /// <summary>
        /// Cancels the first two Transform.parent assignments, leaving the laser objects in world
        /// space for UpdateLaser to place.
        /// </summary>
        private void LaserFatherCharged_OnEnter(ILContext il)
        {
            var c = new ILCursor(il);
            if (c.TryGotoNext(MoveType.Before,
                x => x.MatchCallvirt<Transform>(typeof(Transform).GetMethod("set_parent").Name)))
            {
                // The call becomes a pop and a second pop is inserted before it, so both the
                // transform and its new parent are discarded.
                c.Next.OpCode = Cecil.Cil.OpCodes.Pop;
                c.Next.Operand = null;
                c.Emit(Cecil.Cil.OpCodes.Pop);
            }
            else
            {
                Log.Error("il lotf 1");
            }
            // The search resumes after the first match, so this catches the second assignment.
            if (c.TryGotoNext(MoveType.Before,
                x => x.MatchCallvirt<Transform>(typeof(Transform).GetMethod("set_parent").Name)))
            {
                c.Next.OpCode = Cecil.Cil.OpCodes.Pop;
                c.Next.Operand = null;
                c.Emit(Cecil.Cil.OpCodes.Pop);
            }
            else
            {
                Log.Error("il lotf 2");
            }
        }

        /// <summary>
        /// Rewrites the debuff test during cleansing so that lunar ruin can survive on a Brother
        /// body.
        /// </summary>
        private void CleanseSystem_CleanseBodyServer_CharacterBody_refCleanseArgs(ILContext il)
        {
            var c = new ILCursor(il);
            if(c.TryGotoNext(MoveType.After,
                x => x.MatchLdfld<BuffDef>(nameof(BuffDef.isDebuff))
                ))
            {
                // Argument 0 is the body being cleansed, and local 2 is handed to the delegate as
                // the buff under test.
                c.Emit(Cecil.Cil.OpCodes.Ldarg_0);
                c.Emit(Cecil.Cil.OpCodes.Ldloc_2);
                c.EmitDelegate((bool isDebuff, CharacterBody body, BuffDef buff) =>
                {
                    // For a Brother with lunar ruin and the flag true, this gives true && (false
                    // || false || false) = false, so the buff is left in place.
                    return isDebuff && (!BrotherKarmaUtils.IsBrother(body) || buff != DLC2Content.Buffs.lunarruin || !ruin.Value);
                });

            }
            else
            {
                Log.Error("ruin");
            }
            
        }

        /// <summary>
        /// Replaces the secondary skill's whole-stock grant with a refill of a fraction of max
        /// stock that keeps partial recharge progress.
        /// </summary>
        private void LaserFatherBurstPrep_OnEnter(ILContext il)
        {
            var c = new ILCursor(il);
            if (c.TryGotoNext(MoveType.Before,
                x => x.MatchCallvirt<GenericSkill>(nameof(GenericSkill.AddStocksSimulated))
                ))
            {
                // The call becomes a nop and this state is pushed after its two arguments, so the
                // delegate takes the skill, the ignored count and the state.
                c.Next.OpCode = Cecil.Cil.OpCodes.Nop;
                c.Emit(Cecil.Cil.OpCodes.Ldarg_0);
                c.EmitDelegate((GenericSkill skill, int _, LaserFatherBurstPrep burstPrep) =>
                {
                    // For example, refill 0.5, maxStock 3, stopwatch 1 and interval 4 give 1.5 +
                    // 0.25 = 1.75. The stock gains 1 and the stopwatch becomes 0.75 × 4 = 3.
                    float stocks = burstPrep.secondaryRefillPercentage * skill.maxStock;
                    stocks += skill.rechargeStopwatch / skill.finalRechargeInterval;
                    // The clamp never lowers the stock and caps it at maxStock.
                    skill.stock = (int)Mathf.Clamp(skill.stock + Mathf.Floor(stocks), skill.stock, skill.maxStock);
                    skill.rechargeStopwatch = (stocks - Mathf.Floor(stocks)) * skill.finalRechargeInterval;
                    if (skill.stock >= skill.maxStock)
                    {
                        skill.rechargeStopwatch = 0f;
                    }
                });

            }
            else { Log.Error("burt patch fail"); }
        }

        /// <summary>
        /// The coefficient is static and shared by every slam, so setting it after detonation makes
        /// the next slam start from 1 whatever the call left.
        /// </summary>
        private BlastAttack.Result ClubGroundSlam_DetonateAuthority(On.EntityStates.FalseSon.ClubGroundSlam.orig_DetonateAuthority orig, ClubGroundSlam self)
        {
            var result = orig(self);
            ClubGroundSlam.blastProcCoefficient = 1;
            return result;
        }

        private void ClubGroundSlam_OnEnter(On.EntityStates.FalseSon.ClubGroundSlam.orig_OnEnter orig, ClubGroundSlam self)
        {
            ClubGroundSlam.blastProcCoefficient = 1;
            orig(self);
        }

        /// <summary>
        /// Moves the effect to the sprint or standing origin, then aims it along the assisted
        /// camera ray and puts its end at the first hit or the ray's end.
        /// </summary>
        static void UpdateLaser(LaserFatherCharged self)
        {
            
            if (self.characterBody.isSprinting)
            {
                self.laserEffect.transform.position = self.laserOriginTransformSprinting.position;
                self.laserEffect.transform.rotation = self.laserOriginTransformSprinting.rotation;
            }
            else
            {
                self.laserEffect.transform.position = self.laserOriginTransformStanding.position;
                self.laserEffect.transform.rotation = self.laserOriginTransformStanding.rotation;
            }
            InputBankTest.AimRayInfo aimRay = self.GetCameraAimRay();
            // Taken by reference, so aim assist and the direction changes alter aimRay itself, and
            // the raycast below uses them.
            ref Ray ray = ref aimRay.ray;
            TrajectoryAimAssist.ApplyTrajectoryAimAssist(ref ray, LaserFatherCharged.maxDistance, self.gameObject, 1f);
            var aimpos = aimRay.GetEndPosition();
            ray.direction = aimpos - ray.origin;
            RaycastHit hit = default;

            if (self.laserEffect && self.laserChildLocator)
            {
                // A hit closer than the aimed end shortens the beam to the hit point.
                if (aimRay.Raycast(ref hit, (aimpos - ray.origin).magnitude))
                {
                    aimpos = hit.point;
                    ray.direction = aimpos - ray.origin;
                }

                self.laserEffect.transform.rotation = Util.QuaternionSafeLookRotation(ray.direction);
                self.laserEffectEnd.transform.position = aimpos;
            }
        }
    }
}
