/*
 * Checks the solar drones on a hybrid generator's view. Each view is built the way the game builds
 * one: an Animator, then a StaticEntityMb whose Initialize is handed the generator. After that the
 * tests expect a SolarDroneAnimController on the same object. Rain ticks from Game.Tick switch the
 * drones between deployed and retracted, and each switch is read back from the stub Animator's
 * LastPlayed. Controllers come either from RuntimeAnimatorController objects left alive in the
 * process or from a bundle file in the mod folder, so each case starts with neither of them and
 * with the mod's caches empty.
 */
using System;
using System.IO;
using HarmonyLib;
using Mafi;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core.Prototypes;
using Mafi.Unity.Entities.Static;
using UnityEngine;
using Xunit;

namespace MyPowerMOD.Tests
{
  public class DroneTests
  {
    private readonly ProtosDb m_protosDb = new ProtosDb();

    /// <summary>
    /// The mod caches the controllers it finds and every controller made stays loaded, so each case
    /// starts with none.
    /// </summary>
    public DroneTests()
    {
      // xUnit builds a new instance for every case, so this runs before each test. Destroy removes
      // the controller from the stub's list of live objects, and that list is what
      // Resources.FindObjectsOfTypeAll reads.
      foreach (RuntimeAnimatorController controller in Resources.FindObjectsOfTypeAll<RuntimeAnimatorController>())
        UnityEngine.Object.Destroy(controller);
      // This cache field is private, so Harmony's Traverse sets it to null by reflection. The two
      // public caches are then cleared directly.
      Traverse.Create(typeof(HybridGeneratorPatches)).Field("s_cachedAnimController").SetValue(null);
      HybridGeneratorPatches.CachedDeployController = null;
      HybridGeneratorPatches.CachedRetractController = null;
    }

    /// <summary>The generator's view, as the game makes it.</summary>
    private static Animator View(ElectricityGeneratorFromProduct generator)
    {
      // The Animator goes on first, so it is already on the view when Initialize is called with
      // the generator.
      GameObject view = new GameObject("HybridGenerator");
      Animator animator = view.AddComponent<Animator>();
      view.AddComponent<StaticEntityMb>().Initialize(generator);
      return animator;
    }

    private static AnimatorControllerParameter Parameter(string name, AnimatorControllerParameterType type)
    {
      return new AnimatorControllerParameter { name = name, type = type };
    }

    [Fact]
    public void DronesDeployAndRetractWithTheWeather()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb);
      // This controller is not stored anywhere. The Object constructor keeps it in the live list,
      // where Resources.FindObjectsOfTypeAll returns it, and it carries the Deploy and Retract
      // triggers.
      new RuntimeAnimatorController
      {
        name = "trigger mechanism Variant",
        parameters = new[]
        {
          Parameter("Deploy", AnimatorControllerParameterType.Trigger),
          Parameter("Retract", AnimatorControllerParameterType.Trigger),
        },
      };
      var generator = Game.Generator(m_protosDb);
      Game.Weather.RainIntensity = Percent.Zero;
      // With no rain, the drones are expected to be deployed, with the Deploy trigger fired, as
      // soon as the view is initialized and before any tick.
      Animator animator = View(generator);
      SolarDroneAnimController drones = animator.GetComponent<SolarDroneAnimController>();
      Assert.True(drones.IsDeployed);
      Assert.Equal("trigger Deploy", animator.LastPlayed);

      // Rain at 40% retracts the drones, and the next dry tick deploys them again.
      Game.Tick(generator, 40);
      Assert.False(drones.IsDeployed);
      Assert.Equal("trigger Retract", animator.LastPlayed);

      Game.Tick(generator, 0);
      Assert.True(drones.IsDeployed);
      Assert.Equal("trigger Deploy", animator.LastPlayed);

      // A second dry tick in a row must play nothing, because only a change between deployed and
      // retracted is expected to set LastPlayed.
      animator.LastPlayed = null;
      Game.Tick(generator, 0);
      Assert.Null(animator.LastPlayed);
    }

    [Fact]
    public void PlaysThePairFromTheModBundle()
    {
      string modDir = Game.TempDir();
      Directory.CreateDirectory(Path.Combine(modDir, "AssetBundles"));
      // The stub bundle is a text file under AssetBundles, named power_towe_3701, that lists one
      // asset name per line. Here it lists the two controllers.
      File.WriteAllLines(Path.Combine(modDir, "AssetBundles", "power_towe_3701"), new[] { "DeployTrigger", "RetractTrigger" });
      using MyPowerMOD mod = Game.Load(m_protosDb, modDir: modDir);
      var generator = Game.Generator(m_protosDb);
      Game.Weather.RainIntensity = Percent.Zero;
      Animator animator = View(generator);
      // The view's controller is expected to become the DeployTrigger asset, played by state hash
      // 0 through Play(int, ...). Rain then swaps it for RetractTrigger.
      Assert.Equal("state 0 of DeployTrigger", animator.LastPlayed);

      Game.Tick(generator, 40);
      Assert.Equal("state 0 of RetractTrigger", animator.LastPlayed);
    }

    [Theory]
    [InlineData(true, "Blend", "trigger Deploy", "trigger Retract")]
    [InlineData(false, "Blend", "float Blend = 1", "float Blend = 0")]
    [InlineData(false, null, "state Deploy", "state Retract")]
    public void PlaysByTriggersElseFloatElseStateNames(bool triggers, string floatName, string deployed, string retracted)
    {
      // First row: with both triggers present they win, even next to a float. Second row: a lone
      // float gets 1 when deployed and 0 when retracted. Third row: with no parameters, the Deploy
      // and Retract state names are played.
      RuntimeAnimatorController controller = new RuntimeAnimatorController();
      if (triggers)
        controller.parameters = new[]
        {
          Parameter("Deploy", AnimatorControllerParameterType.Trigger),
          Parameter("Retract", AnimatorControllerParameterType.Trigger),
          Parameter(floatName, AnimatorControllerParameterType.Float),
        };
      else if (floatName != null)
        controller.parameters = new[] { Parameter(floatName, AnimatorControllerParameterType.Float) };
      GameObject view = new GameObject("View");
      Animator animator = view.AddComponent<Animator>();
      // AddComponent runs the new component's Awake at once, so the controller is already in place
      // by then. Here the component is driven directly, with no generator.
      animator.runtimeAnimatorController = controller;
      SolarDroneAnimController drones = view.AddComponent<SolarDroneAnimController>();

      drones.PlayDeploy();
      Assert.Equal(deployed, animator.LastPlayed);
      drones.PlayRetract();
      Assert.Equal(retracted, animator.LastPlayed);
    }

    [Fact]
    public void WarnsWhenNoControllerIsFound()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb, modDir: Game.TempDir());
      var generator = Game.Generator(m_protosDb);
      // The stub Log.Warning writes to Console, so the console output is captured here. The
      // finally block restores the real writer even if View throws, so later output is not lost.
      TextWriter console = Console.Out;
      StringWriter output = new StringWriter();
      Console.SetOut(output);
      try
      {
        View(generator);
      }
      finally
      {
        Console.SetOut(console);
      }
      Assert.Contains("Failed to load controller", output.ToString());
    }
  }
}
