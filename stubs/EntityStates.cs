// Stand-in for the game's False Son states: plain bodies of the shape the plug-in's hooks look for.
using RoR2;
using UnityEngine;

namespace EntityStates.FalseSon;

public class EntityState
{
    public CharacterBody characterBody;
    public GenericSkill secondary;
    public GameObject gameObject => characterBody.gameObject;
}

public class ClubGroundSlam : EntityState
{
    public static float blastProcCoefficient = 1;
    public float procCoefficient;

    public void OnEnter() => procCoefficient = blastProcCoefficient;

    public BlastAttack.Result DetonateAuthority()
    {
        blastProcCoefficient = procCoefficient / 2;
        return new(1);
    }
}

public class LaserFatherBurstPrep : EntityState
{
    public float secondaryRefillPercentage;

    public void OnEnter() => secondary.AddStocksSimulated(secondary.maxStock);
}

public class LaserFatherCharged : EntityState
{
    public static float maxDistance = 100;
    public GameObject laserEffect, laserEffectEnd;
    public ChildLocator laserChildLocator;
    public Transform laserOriginTransformStanding = new() { position = new(0, 1, 0) }, laserOriginTransformSprinting = new() { position = new(0, 1, 1) };

    public InputBankTest.AimRayInfo GetCameraAimRay() => new(characterBody.aimRay, maxDistance);

    public void OnEnter()
    {
        laserEffect = new("LaserEffect");
        laserChildLocator = laserEffect.AddComponent<ChildLocator>();
        laserEffectEnd = new("LaserEffectEnd");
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
