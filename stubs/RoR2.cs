// Stand-in for the game's RoR2 namespace. The one collider is the ground, at y = 0.
using UnityEngine;

namespace RoR2;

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

public class CleanseSystem
{
    public struct CleanseArgs;

    /// <summary>
    /// Ignores args and only removes debuffs, unlike the game, whose cleanse also clears the other
    /// effects that args select.
    /// </summary>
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

public class BlastAttack
{
    public record struct Result(int hitCount);
}

public class InputBankTest
{
    public record struct AimRayInfo(Ray ray, float distance)
    {
        public Ray ray = ray;
        public Vector3 GetEndPosition() => ray.origin + ray.direction * distance;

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
    /// <summary>
    /// Leaves the ray unchanged; in the game, aim assist can bend it toward a target.
    /// </summary>
    public static void ApplyTrajectoryAimAssist(ref Ray aimRay, float maxDistance, GameObject owner, float strength) { }
}

public static class Util
{
    public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => new(forward.normalized);
}

public class ChildLocator : MonoBehaviour;
