using EntityStates.FalseSon;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using UnityEngine;
using Xunit;

// Harmony's patches hold for the whole process: the plug-in loads once, in a fresh directory.
public class LoadedPlugin
{
    public StringWriter Output = new();
    public BepInEx.BaseUnityPlugin Plugin;
    public string LoadOutput;

    public LoadedPlugin()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(Output);
        Plugin = BepInEx.Bootstrap.Chainloader.Load(AppContext.BaseDirectory + "FalseSonFix.dll").Single();
        LoadOutput = Output.ToString();
    }
}

public class PluginTests(LoadedPlugin loaded) : IClassFixture<LoadedPlugin>
{
    [Fact]
    public void LoadsWithItsConfigEntryAndEveryPatch()
    {
        Assert.Equal(["[main]", "does mithrix cleanse ruin = false"], File.ReadAllLines("BepInEx/config/com.eldelin.FalseSonFixes.cfg"));
        Assert.DoesNotContain("[Error", loaded.LoadOutput);
    }

    [Fact]
    public void SlamPinsTheProcCoefficient()
    {
        ClubGroundSlam.blastProcCoefficient = 0.3f;
        var slam = new ClubGroundSlam();
        slam.OnEnter();
        Assert.Equal(1, slam.procCoefficient);
        Assert.Equal(1, slam.DetonateAuthority().hitCount);
        Assert.Equal(1, ClubGroundSlam.blastProcCoefficient);
    }

    [Theory]
    [InlineData(0, 1, 3)]
    [InlineData(2, 3, 0)]
    public void BurstPrepRefillsHalfTheSecondary(int stock, int stockAfter, float stopwatchAfter)
    {
        var skill = new GenericSkill { stock = stock, maxStock = 3, rechargeStopwatch = 1, finalRechargeInterval = 4 };
        new LaserFatherBurstPrep { skillLocator = new() { secondary = skill }, secondaryRefillPercentage = 0.5f }.OnEnter();
        Assert.Equal((stockAfter, stopwatchAfter), (skill.stock, skill.rechargeStopwatch));
    }

    [Fact]
    public void CleanseSparesRuinOnABrotherWhileTheFlagIsOn()
    {
        var flag = loaded.Plugin.Config.Bind("main", "does mithrix cleanse ruin", false);
        Assert.Equal(["armor"], Cleanse("BrotherBody"));
        flag.Value = true;
        Assert.Equal(["lunarruin", "armor"], Cleanse("BrotherBody"));
        Assert.Equal(["armor"], Cleanse("LemurianBody"));
        flag.Value = false;
    }

    static IEnumerable<string> Cleanse(string bodyName)
    {
        var body = new GameObject(bodyName).AddComponent<CharacterBody>();
        body.buffs.AddRange([DLC2Content.Buffs.lunarruin, new() { name = "bleed", isDebuff = true }, new() { name = "armor" }]);
        var args = new CleanseSystem.CleanseArgs();
        CleanseSystem.CleanseBodyServer(body, ref args);
        return body.buffs.Select(b => b.name);
    }

    [Fact]
    public void AHookThatFindsNothingLogsAndLeavesTheMethod()
    {
        var method = typeof(PluginTests).GetMethod(nameof(Twice));
        HookEndpointManager.Modify(method, Delegate.CreateDelegate(typeof(ILContext.Manipulator), loaded.Plugin, "LaserFatherBurstPrep_OnEnter"));
        Assert.Contains("[Error  :FalseSonFixes] burt patch fail", loaded.Output.ToString());
        Assert.Equal(4, method.Invoke(null, [2]));
    }

    public static int Twice(int x) => x * 2;

    [Fact]
    public void LaserStaysInWorldSpaceAndIsPlacedEachFrame()
    {
        var laser = Laser(-1);
        Assert.Null(laser.laserEffect.transform.parent ?? laser.laserEffectEnd.transform.parent);
        laser.FixedUpdate();
        Assert.Equal(default, laser.laserEffect.transform.position);
        laser.laserEffect.SendMessage("LateUpdate");
        Assert.Equal(new Vector3(0, 1, 0), laser.laserEffect.transform.position);
        Assert.Equal(Util.QuaternionSafeLookRotation(new Vector3(0, -1, 1)), laser.laserEffect.transform.rotation);
        Assert.Equal(new Vector3(0, 0, 2), laser.laserEffectEnd.transform.position);
    }

    [Fact]
    public void LaserFollowsTheSprintOriginMissesUpwardAndStopsWithItsEffect()
    {
        var laser = Laser(1);
        laser.characterBody.isSprinting = true;
        laser.laserEffect.SendMessage("LateUpdate");
        Assert.Equal(new Vector3(0, 1, 1), laser.laserEffect.transform.position);
        Assert.Equal(laser.GetCameraAimRay().GetEndPosition(), laser.laserEffectEnd.transform.position);
        laser.OnExit();
        laser.characterBody.isSprinting = false;
        laser.laserEffect.SendMessage("LateUpdate");
        Assert.Equal(new Vector3(0, 1, 1), laser.laserEffect.transform.position);
    }

    static LaserFatherCharged Laser(float aimY)
    {
        var laser = new LaserFatherCharged { characterBody = new GameObject("BrotherBody").AddComponent<CharacterBody>() };
        laser.characterBody.aimRay = new Ray(new Vector3(0, 2, 0), new Vector3(0, aimY, 1));
        laser.laserOriginTransformStanding.position = new Vector3(0, 1, 0);
        laser.laserOriginTransformSprinting.position = new Vector3(0, 1, 1);
        laser.OnEnter();
        return laser;
    }
}
