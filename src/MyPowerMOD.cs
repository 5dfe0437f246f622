/*
 * Entry point the game loads for this mod. It registers HybridGeneratorData and reloads
 * translations at construction, prototype registration and early init. In Initialize it hands the
 * weather manager and mod root to HybridGeneratorPatches and then applies the Harmony patches.
 * Dispose removes every patch registered under the same Harmony id.
 */
using System;
using HarmonyLib;
using Mafi;
using Mafi.Collections;
using Mafi.Core;
using Mafi.Core.Environment;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;

namespace MyPowerMOD
{
  public sealed class MyPowerMOD : IMod, IDisposable
  {
    private Harmony m_harmony;

    public string Name => "MyPowerMOD";
    public int Version => 1;
    public bool IsUiOnly => false;
    public Option<IConfig> ModConfig => Option<IConfig>.None;
    public ModManifest Manifest { get; }
    public ModJsonConfig JsonConfig { get; }

    public MyPowerMOD(ModManifest manifest)
    {
      Manifest = manifest;
      JsonConfig = new ModJsonConfig(this);
      // Each Initialize call reloads translations using the language reported at that moment.
      ModTranslation.Initialize(Manifest.RootDirectoryPath);
    }

    public void RegisterPrototypes(ProtoRegistrator registrator)
    {
      ModTranslation.Initialize(Manifest.RootDirectoryPath);
      registrator.RegisterData<HybridGeneratorData>();
    }

    public void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool gameWasLoaded)
    {
    }

    public void EarlyInit(DependencyResolver resolver)
    {
      ModTranslation.Initialize(Manifest.RootDirectoryPath);
    }

    public void Initialize(DependencyResolver resolver, bool gameWasLoaded)
    {
      // Set before ApplyPatches so the first patched call already sees the weather manager and the
      // bundle path.
      HybridGeneratorPatches.WeatherManager = resolver.Resolve<IWeatherManager>();
      HybridGeneratorPatches.ModRootPath = Manifest.RootDirectoryPath;
      m_harmony = new Harmony("com.evvanor.mypowermod.hybrid");
      HybridGeneratorPatches.ApplyPatches(m_harmony);
    }

    public void MigrateJsonConfig(VersionSlim previousVersion, Dict<string, object> oldConfig)
    {
    }

    public void Dispose()
    {
      // Uses the same id as Initialize; m_harmony is null if Initialize never ran, and the call is
      // skipped.
      m_harmony?.UnpatchAll("com.evvanor.mypowermod.hybrid");
    }
  }
}
