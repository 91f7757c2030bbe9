/*
 * Stand-in for the game: a body, a skill, the cleanse and the False Son states, with plain bodies
 * of the shape the plug-in's hooks look for. The one collider is flat ground at y = 0.
 */
using RoR2;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        public bool isSprinting;
        public Ray aimRay;
        public List<BuffDef> buffs = new();
    }

    public class BuffDef
    {
        public string name;
        public bool isDebuff;
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            public static BuffDef lunarruin = new() { name = "lunarruin", isDebuff = true };
        }
    }

    public static class BrotherKarmaUtils
    {
        public static bool IsBrother(CharacterBody body) => body.gameObject.name.StartsWith("Brother");
    }

    public static class CleanseSystem
    {
        public struct CleanseArgs;

        public static void CleanseBodyServer(CharacterBody characterBody, ref CleanseArgs args)
        {
            List<BuffDef> buffs = characterBody.buffs;
            for (int i = buffs.Count - 1; i >= 0; i--)
            {
                BuffDef buffDef = buffs[i];
                if (buffDef.isDebuff)
                {
                    buffs.Remove(buffDef);
                }
            }
        }
    }

    public class GenericSkill
    {
        public int stock, maxStock;
        public float rechargeStopwatch, finalRechargeInterval;
        public void AddStocksSimulated(int count) => stock = Math.Min(stock + count, maxStock);
    }

    public class SkillLocator
    {
        public GenericSkill secondary;
    }

    public class BlastAttack
    {
        public struct Result
        {
            public int hitCount;
        }
    }

    public class InputBankTest
    {
        public struct AimRayInfo
        {
            public Ray ray;
            public float distance;
            public Vector3 GetEndPosition() => ray.origin + ray.direction * distance;

            // Hits the ground where the ray meets it within maxDistance.
            public bool Raycast(ref RaycastHit hit, float maxDistance)
            {
                float along = -ray.origin.y / ray.direction.y;
                hit.point = ray.origin + ray.direction * along;
                return along >= 0 && along <= maxDistance;
            }
        }
    }

    public static class TrajectoryAimAssist
    {
        public static void ApplyTrajectoryAimAssist(ref Ray aimRay, float maxDistance, GameObject owner, float strength) { }
    }

    public static class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => new(forward.normalized);
    }
}

public class ChildLocator : MonoBehaviour;

namespace EntityStates
{
    public class EntityState
    {
        public CharacterBody characterBody;
        public SkillLocator skillLocator;
        public GameObject gameObject => characterBody.gameObject;
    }
}

namespace EntityStates.FalseSon
{
    public class ClubGroundSlam : EntityState
    {
        public static float blastProcCoefficient = 1;
        public float procCoefficient;

        public void OnEnter() => procCoefficient = blastProcCoefficient;

        // Each detonation halves the shared coefficient that the next slam reads.
        public BlastAttack.Result DetonateAuthority()
        {
            blastProcCoefficient = procCoefficient / 2;
            return new BlastAttack.Result { hitCount = 1 };
        }
    }

    public class LaserFatherBurstPrep : EntityState
    {
        public float secondaryRefillPercentage;

        public void OnEnter() => skillLocator.secondary.AddStocksSimulated(skillLocator.secondary.maxStock);
    }

    public class LaserFatherCharged : EntityState
    {
        public static float maxDistance = 100;
        public GameObject laserEffect, laserEffectEnd;
        public ChildLocator laserChildLocator;
        public Transform laserOriginTransformStanding = new(), laserOriginTransformSprinting = new();

        public InputBankTest.AimRayInfo GetCameraAimRay() => new() { ray = characterBody.aimRay, distance = maxDistance };

        public void OnEnter()
        {
            laserEffect = new GameObject("LaserEffect");
            laserChildLocator = laserEffect.AddComponent<ChildLocator>();
            laserEffectEnd = new GameObject("LaserEffectEnd");
            laserEffect.transform.parent = laserOriginTransformStanding;
            laserEffectEnd.transform.parent = laserEffect.transform;
        }

        public void FixedUpdate()
        {
            if (laserEffect)
            {
                laserEffect.transform.position = laserOriginTransformStanding.position;
            }
        }

        public void OnExit() => UnityEngine.Object.Destroy(laserEffect);
    }
}
