/*
 * Turns the generator whose prototype id matches the mod's hybrid id into a solar producer
 * whenever rain intensity is zero, and leaves it to the game's own fuel logic otherwise.
 * ApplyPatches installs Harmony prefixes on the generator's max-generation and generation methods,
 * and a postfix on entity view initialization. WeatherManager and ModRootPath must be set before
 * those patches run. The prefixes share s_solarModeEntities with UpdateAnimation, so each change
 * between sunny and rainy fires one deploy or retract on the entity's SolarDroneAnimController.
 * The postfix attaches that controller and records it in EntityAnimControllers. Animator
 * controllers are looked up among loaded assets, with the mod's asset bundle as a fallback, and
 * kept in static fields that SolarDroneAnimController also reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Environment;
using Mafi.Core.Prototypes;
using Mafi.Unity.Entities;
using Mafi.Unity.Entities.Static;
using UnityEngine;
using ElectricityGeneratorFromProduct = Mafi.Base.Prototypes.Machines.PowerGenerators.ElectricityGeneratorFromProduct;

namespace MyPowerMOD
{
  internal static class HybridGeneratorPatches
  {
    /// <summary>
    /// Only entities of this prototype are affected; every other generator passes straight through
    /// to the game's code.
    /// </summary>
    private static readonly Proto.ID s_targetProtoId = new Proto.ID("MyPowerMOD_HybridGenerator");
    /// <summary>
    /// Read once when the class is first used, so the solar output is fixed for the rest of the
    /// session.
    /// </summary>
    private static readonly Electricity s_solarOutput = HybridGeneratorData.SolarOutput;
    /// <summary>
    /// Stays null until MyPowerMOD.Initialize sets it; while it is null, IsSunnyMode reports false
    /// and the generator behaves exactly as the unpatched game's.
    /// </summary>
    internal static IWeatherManager WeatherManager;
    internal static string ModRootPath;
    /// <summary>
    /// Holds the ids whose drone is currently deployed; UpdateAnimation compares the current
    /// weather against membership here to detect transitions.
    /// </summary>
    private static readonly HashSet<EntityId> s_solarModeEntities = new HashSet<EntityId>();
    /// <summary>
    /// Filled by Postfix_EntityMbInit; a later write for the same id replaces the earlier
    /// controller.
    /// </summary>
    internal static readonly Dictionary<EntityId, SolarDroneAnimController>
      EntityAnimControllers = new Dictionary<EntityId, SolarDroneAnimController>();

    // ---- 缓存的动画控制器 ----
    private static RuntimeAnimatorController s_cachedAnimController;
    /// <summary>
    /// Deploy and retract are separate controllers, and SolarDroneAnimController switches between
    /// them only when both are non-null.
    /// </summary>
    internal static RuntimeAnimatorController CachedDeployController;
    internal static RuntimeAnimatorController CachedRetractController;

    internal static bool IsTargetEntity(ElectricityGeneratorFromProduct entity)
    {
      return entity != null && entity.Prototype.Id == s_targetProtoId;
    }

    internal static bool IsSunnyMode()
    {
      // Sunny means exactly zero rain; any rain, however light, returns the generator to fuel
      // mode.
      return WeatherManager != null && WeatherManager.RainIntensity.IsZero;
    }

    /// <summary>从已加载的游戏资源或模组 AssetBundle 中找到动画控制器</summary>
    private static RuntimeAnimatorController LoadAnimatorController()
    {
      // Only the main controller short-circuits here; if just the deploy/retract pair was found,
      // each call scans again.
      if (s_cachedAnimController != null) return s_cachedAnimController;

      try
      {
        // 方法1：扫描所有已加载的 RuntimeAnimatorController（原版游戏资源）
        RuntimeAnimatorController[] all = Resources.FindObjectsOfTypeAll<RuntimeAnimatorController>();
        if (all != null && all.Length > 0)
        {
          // A later asset with the same name overwrites an earlier match, so the last one returned
          // wins.
          foreach (RuntimeAnimatorController rc in all)
          {
            if (rc.name == "trigger mechanism Variant")
              s_cachedAnimController = rc;
            else if (rc.name == "DeployTrigger")
              CachedDeployController = rc;
            else if (rc.name == "RetractTrigger")
              CachedRetractController = rc;
          }
        }

        // 方法2：自己加载 AssetBundle 并从中取动画控制器（作为备选）
        if (s_cachedAnimController == null && CachedDeployController == null)
        {
          // The bundle is tried only when neither the main controller nor a deploy controller was
          // found among loaded assets, and its path depends on ModRootPath already being set.
          AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(ModRootPath, "AssetBundles", "power_towe_3701"));
          if (bundle != null)
          {
            // 尝试多种名字
            s_cachedAnimController = bundle.LoadAsset<RuntimeAnimatorController>("trigger mechanism Variant");
            if (s_cachedAnimController == null)
            {
              CachedDeployController = bundle.LoadAsset<RuntimeAnimatorController>("DeployTrigger");
              CachedRetractController = bundle.LoadAsset<RuntimeAnimatorController>("RetractTrigger");
            }
            // Unloading with false frees the bundle but keeps the controllers already loaded from
            // it usable.
            bundle.Unload(false);
          }
        }
      }
      catch (Exception ex)
      {
        // A failure leaves the static fields as they were, and the method returns whatever main
        // controller it has, possibly null.
        Log.Warning("[MyPowerMOD] LoadAnimatorController error: " + ex.Message);
      }

      return s_cachedAnimController;
    }

    /// <summary>
    /// Each of the three patches is looked up and applied on its own; a missing method is logged
    /// and the remaining patches still go in.
    /// </summary>
    internal static void ApplyPatches(Harmony harmony)
    {
      MethodInfo getMaxGenerationMethod = AccessTools.Method(
        typeof(ElectricityGeneratorFromProduct), "GetCurrentMaxGeneration");
      if (getMaxGenerationMethod != null)
      {
        HarmonyMethod harmonyMethod =
          new HarmonyMethod(typeof(HybridGeneratorPatches).GetMethod(
            nameof(Prefix_GetCurrentMaxGeneration), BindingFlags.Static | BindingFlags.NonPublic));
        harmony.Patch(getMaxGenerationMethod, harmonyMethod);
      }
      else
        Log.Warning("[MyPowerMOD] Failed to find GetCurrentMaxGeneration method!");

      MethodInfo generateMethod = AccessTools.Method(
        typeof(ElectricityGeneratorFromProduct), "GenerateAsMuchAs");
      if (generateMethod != null)
      {
        HarmonyMethod harmonyMethod =
          new HarmonyMethod(typeof(HybridGeneratorPatches).GetMethod(
            nameof(Prefix_GenerateAsMuchAs), BindingFlags.Static | BindingFlags.NonPublic));
        harmony.Patch(generateMethod, harmonyMethod);
      }
      else
        Log.Warning("[MyPowerMOD] Failed to find GenerateAsMuchAs method!");

      // Applied as a postfix so the game's own view setup has finished before the animator is
      // touched.
      MethodInfo entityMbInitMethod = AccessTools.Method(typeof(EntityMb), "Initialize", new[] { typeof(IEntity) });
      if (entityMbInitMethod != null)
      {
        HarmonyMethod harmonyMethod =
          new HarmonyMethod(typeof(HybridGeneratorPatches).GetMethod(
            nameof(Postfix_EntityMbInit), BindingFlags.Static | BindingFlags.NonPublic));
        harmony.Patch(entityMbInitMethod, postfix: harmonyMethod);
      }
      else
        Log.Warning("[MyPowerMOD] Failed to find EntityMb.Initialize method!");
    }

    /// <summary>
    /// When a Harmony prefix returns false, the original method is skipped and __result is used;
    /// returning true lets the original run and assign canGenerate itself.
    /// </summary>
    private static bool Prefix_GetCurrentMaxGeneration(
      ElectricityGeneratorFromProduct __instance, out bool canGenerate, ref Electricity __result)
    {
      if (!IsTargetEntity(__instance))
      {
        // The out parameter must be assigned on every path, and the original method assigns its
        // own value after this.
        canGenerate = false;
        return true;
      }

      bool sunnyMode = IsSunnyMode();
      // Called before the mode check so that a switch to rainy weather still retracts the drone.
      UpdateAnimation(__instance.Id, sunnyMode);

      if (!sunnyMode)
      {
        canGenerate = false;
        return true;
      }

      // When the generator is enabled in sunshine, this returns the solar output with canGenerate
      // true. When it is disabled, it returns Electricity.Zero with canGenerate false. In both
      // cases the original calculation is skipped.
      canGenerate = __instance.IsEnabled;
      __result = canGenerate ? s_solarOutput : Electricity.Zero;
      return false;
    }

    /// <summary>
    /// In solar mode this replaces fuel burning. It returns the free capacity it is offered, up to
    /// the solar output, and reports it as a fuel-usage percent of the solar output; for example, 50
    /// free against 200 solar gives 25%.
    /// </summary>
    private static bool Prefix_GenerateAsMuchAs(
      ElectricityGeneratorFromProduct __instance, Electricity freeCapacity,
      Electricity currentMaxGeneration, ref Electricity __result)
    {
      if (!IsTargetEntity(__instance)) return true;
      if (!IsSunnyMode()) return true;

      // Clamping keeps both the returned production and the percent from exceeding the solar
      // output.
      if (freeCapacity.Value > s_solarOutput.Value) freeCapacity = s_solarOutput;
      Percent percent = Percent.FromRatio(freeCapacity.Value, s_solarOutput.Value);
      Traverse traverse = Traverse.Create(__instance);
      // These members are set through Traverse because the skipped original would normally update
      // them.
      traverse.Field("m_workedLastTrick").SetValue(true);
      traverse.Property("CurrentFuelUsage").SetValue(percent);
      // Advances the generator's animation states using the same percent; this step is skipped
      // when there is no provider.
      __instance.AnimationStatesProvider?.Step(percent, Percent.Zero);
      __result = freeCapacity;
      return false;
    }

    private static void Postfix_EntityMbInit(EntityMb __instance)
    {
      // Only static entity views can carry the hybrid generator, so any other view returns at
      // once.
      StaticEntityMb staticEntityMb = __instance as StaticEntityMb;
      if (staticEntityMb == null) return;

      IEntity entity = staticEntityMb.Entity;
      ElectricityGeneratorFromProduct generator = entity as ElectricityGeneratorFromProduct;
      if (generator == null || !IsTargetEntity(generator)) return;

      Animator animator = __instance.GetComponent<Animator>();
      if (animator != null)
      {
        // LoadAnimatorController returns only the main controller. When just the deploy/retract
        // pair exists, this takes the else branch and keeps the existing controller, and
        // SolarDroneAnimController swaps in the pair on its first deploy.
        RuntimeAnimatorController controller = LoadAnimatorController();
        if (controller != null)
        {
          animator.runtimeAnimatorController = controller;
          animator.enabled = true;
        }
        else
        {
          // 没有独立控制器，启用原版 Animator
          animator.enabled = true;
          Log.Warning(
            "[MyPowerMOD] Failed to load controller, enabling existing Animator for " + entity.Id.Value.ToString());
        }
      }

      // A component already on the object is reused. The controller is assigned above first, so an
      // added component's Awake, which runs on AddComponent for an active object, detects that
      // controller's parameters.
      SolarDroneAnimController solarDroneAnimController = __instance.GetComponent<SolarDroneAnimController>();
      if (solarDroneAnimController == null)
        solarDroneAnimController = __instance.gameObject.AddComponent<SolarDroneAnimController>();
      EntityAnimControllers[entity.Id] = solarDroneAnimController;

      // Marking the entity here means the next sunny GetCurrentMaxGeneration sees no transition
      // and does not deploy a second time.
      if (IsSunnyMode())
      {
        s_solarModeEntities.Add(entity.Id);
        solarDroneAnimController.PlayDeploy();
      }
    }

    /// <summary>
    /// Acts only on transitions. Sunny and absent from the set adds the id and deploys; rainy and
    /// present removes it and retracts. Repeated calls in the same weather do nothing.
    /// </summary>
    private static void UpdateAnimation(EntityId entityId, bool isSunny)
    {
      bool wasSunny = s_solarModeEntities.Contains(entityId);
      if (isSunny && !wasSunny)
      {
        s_solarModeEntities.Add(entityId);
        // A missing or destroyed controller still updates the set, so that animation is skipped
        // rather than retried later.
        if (EntityAnimControllers.TryGetValue(entityId, out var animController) && animController != null)
        {
          // Animation errors are logged and swallowed so they never interrupt power generation.
          try { animController.PlayDeploy(); }
          catch (Exception ex) { Log.Warning("[MyPowerMOD] PlayDeploy error: " + ex.Message); }
        }
      }
      else if (!isSunny && wasSunny)
      {
        s_solarModeEntities.Remove(entityId);
        if (EntityAnimControllers.TryGetValue(entityId, out var animController) && animController != null)
        {
          try { animController.PlayRetract(); }
          catch (Exception ex) { Log.Warning("[MyPowerMOD] PlayRetract error: " + ex.Message); }
        }
      }
    }
  }
}
