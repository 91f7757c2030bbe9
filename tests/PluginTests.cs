/*
 * Checks the plug-in's effect on the stub game classes after one load in the static constructor.
 * That load runs in a fresh temporary working directory, so the config file starts absent. Console
 * output is captured so that logged errors can be checked. Most tests drive a hooked game method
 * and assert values that differ from what the stub body alone gives. All tests share the loaded
 * plug-in, its config entries and static game fields.
 */
using EntityStates.FalseSon;
using MonoMod.Cil;
using RoR2;
using UnityEngine;
using Xunit;

public class PluginTests
{
    static StringWriter output = new();
    static BepInEx.BaseUnityPlugin plugin;

    static PluginTests()
    {
        // Inside a fresh directory, BepInEx/config does not exist yet, so Bind has to write the
        // default.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(output);
        plugin = BepInEx.Bootstrap.Chainloader.Load(AppContext.BaseDirectory + "FalseSonFix.dll").Single();
    }

    [Fact]
    public void LoadsWithItsConfigEntryAndEveryPatch()
    {
        // With no file, Bind finds no section (start is -1) and inserts the header and then the
        // key, with the bool default lowercased.
        Assert.Equal(["[main]", "does mithrix cleanse ruin = false"], File.ReadAllLines("BepInEx/config/com.eldelin.FalseSonFixes.cfg"));
        Assert.DoesNotContain("[Error", output.ToString());
    }

    [Fact]
    public void SlamPinsTheProcCoefficient()
    {
        ClubGroundSlam.blastProcCoefficient = 0.3f;
        var slam = new ClubGroundSlam();
        slam.OnEnter();
        // The static field was set to 0.3, yet 1 is expected. After DetonateAuthority, the stub
        // body would halve it, but 1 is still expected.
        Assert.Equal(1, slam.procCoefficient);
        Assert.Equal(new(1), slam.DetonateAuthority());
        Assert.Equal(1, ClubGroundSlam.blastProcCoefficient);
    }

    /// <summary>
    /// Each case gives a starting stock and the expected stock and stopwatch. The unhooked stub
    /// would give stock 3 in both cases and leave the stopwatch at 1.
    /// </summary>
    [Theory, InlineData(0, 1, 3), InlineData(2, 3, 0)]
    public void BurstPrepRefillsHalfTheSecondary(int stock, int stockAfter, float stopwatchAfter)
    {
        var skill = new GenericSkill { stock = stock, maxStock = 3, rechargeStopwatch = 1, finalRechargeInterval = 4 };
        new LaserFatherBurstPrep { secondary = skill, secondaryRefillPercentage = 0.5f }.OnEnter();
        Assert.Equal((stockAfter, stopwatchAfter), (skill.stock, skill.rechargeStopwatch));
    }

    [Fact]
    public void CleanseSparesRuinOnABrotherWhileTheFlagIsOn()
    {
        // Bind returns any entry already cached under this section and key, so if the plug-in
        // bound it, it sees Value change. The flag is reset at the end because the plug-in is
        // shared.
        var flag = plugin.Config.Bind("main", "does mithrix cleanse ruin", false);
        Assert.Equal(["armor"], Cleanse("BrotherBody"));
        flag.Value = true;
        Assert.Equal(["lunarruin", "armor"], Cleanse("BrotherBody"));
        // A name not starting with Brother fails IsBrother, so ruin is removed even with the flag
        // on.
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
        var log = new StringWriter();
        // Sends this deliberate error to a local writer, keeping it out of the shared output that
        // the load test scans for "[Error".
        Console.SetOut(log);
        MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Modify(method, Delegate.CreateDelegate(typeof(ILContext.Manipulator), plugin, "LaserFatherBurstPrep_OnEnter"));
        Assert.Contains("[Error  :FalseSonFixes] burt patch fail", log.ToString());
        Assert.Equal(4, method.Invoke(null, [2]));
    }

    public static int Twice(int x) => x * 2;

    [Fact]
    public void LaserStaysInWorldSpaceAndIsPlacedEachFrame()
    {
        var laser = new LaserFatherCharged { characterBody = new GameObject("BrotherBody").AddComponent<CharacterBody>() };
        laser.characterBody.aimRay = new(new(0, 2, 5), new(0, -1, 0));
        laser.OnEnter();
        var effect = laser.laserEffect.transform;
        // The result is null only if both the effect and its end have no parent.
        Assert.Null(effect.parent ?? laser.laserEffectEnd.transform.parent);
        laser.FixedUpdate();
        // The stub body would copy the standing origin (0, 1, 0) here; it is expected to stay at
        // (0, 0, 0).
        Assert.Equal(default, effect.position);
        laser.laserEffect.SendMessage("LateUpdate");
        Assert.Equal(new(0, 1, 0), effect.position);
        Assert.Equal(new(new(0, -1, 0)), effect.rotation);
        // The downward ray from (0, 2, 5) meets the ground after 2 units, at (0, 0, 5).
        Assert.Equal(new(0, 0, 5), laser.laserEffectEnd.transform.position);
        laser.characterBody.isSprinting = true;
        // The setter normalizes the direction. Pointing up, along is -2, so Raycast fails, and the
        // end is expected at origin + direction × 100, which is (0, 102, 5).
        laser.characterBody.aimRay.direction = new(0, 1, 0);
        laser.laserEffect.SendMessage("LateUpdate");
        Assert.Equal(new(0, 102, 5), laser.laserEffectEnd.transform.position);
        // After Destroy, SendMessage calls no component, so the effect stays at the sprinting
        // origin (0, 1, 1).
        laser.OnExit();
        laser.characterBody.isSprinting = false;
        laser.laserEffect.SendMessage("LateUpdate");
        Assert.Equal(new(0, 1, 1), effect.position);
    }
}
