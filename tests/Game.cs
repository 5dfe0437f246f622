/*
 * Plays the game's side for the tests. Load runs a mod through its load steps against one shared
 * WeatherManager, Generator builds fuelled generators from a prototype, and Tick runs one tick in
 * the game's order. Weather and the id counter are static, so all tests share them, and that
 * sharing is why the assembly runs them one at a time.
 */
using System;
using System.IO;
using Mafi;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Environment;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Localization;
using Xunit;

// Harmony patches and the mod's statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyPowerMOD.Tests
{
  /// <summary>Does the game's part, as the example does.</summary>
  internal static class Game
  {
    internal static readonly Proto.ID HybridId = new Proto.ID("MyPowerMOD_HybridGenerator");
    internal static readonly WeatherManager Weather = new WeatherManager();
    private static int s_nextId;

    /// <summary>Runs the mod's steps in the game's order, up to Initialize when asked.</summary>
    internal static MyPowerMOD Load(ProtosDb protosDb, bool initialize = true, string modDir = null)
    {
      // English is set before the mod is built, and LoadTests expects the hybrid prototype's name
      // in English.
      LocalizationManager.CurrentLangInfo = new LangInfo { CultureInfoId = "en-US" };
      // Resolve<T> matches with OfType, so this one WeatherManager also answers a request for
      // IWeatherManager.
      DependencyResolver resolver = new DependencyResolver(Weather);
      // Without a modDir, the mod reads its files from the test output folder.
      MyPowerMOD mod = new MyPowerMOD(new ModManifest(modDir ?? AppContext.BaseDirectory));
      mod.RegisterPrototypes(new ProtoRegistrator(protosDb));
      mod.RegisterDependencies(new DependencyResolverBuilder(), protosDb, false);
      mod.EarlyInit(resolver);
      // With initialize: false, a test can tick before the mod's Initialize has run.
      if (initialize)
        mod.Initialize(resolver, false);
      return mod;
    }

    internal static ElectricityGeneratorFromProduct Generator(ElectricityGeneratorFromProductProto proto)
    {
      // Each generator gets the next id and 1000 fuel, so one stock tick of 150 leaves 850.
      return new ElectricityGeneratorFromProduct(new EntityId(++s_nextId), proto) { Fuel = 1000 };
    }

    internal static ElectricityGeneratorFromProduct Generator(ProtosDb protosDb)
    {
      return Generator(protosDb.Get<ElectricityGeneratorFromProductProto>(HybridId));
    }

    /// <summary>One tick as the game runs it: the rain, then the maximum, then generation.</summary>
    internal static Electricity Tick(ElectricityGeneratorFromProduct generator, int rainPercent, int freeCapacity = 150)
    {
      // Rain is set first, so both GetCurrentMaxGeneration and GenerateAsMuchAs see this tick's
      // weather.
      Weather.RainIntensity = Percent.FromRatio(rainPercent, 100);
      Electricity max = generator.GetCurrentMaxGeneration(out bool canGenerate);
      // With the default free capacity of 150, a stock fuelled hybrid tick gives min(150, 500,
      // 1000) = 150. When canGenerate is false, nothing is generated.
      return canGenerate ? generator.GenerateAsMuchAs(new Electricity(freeCapacity), max) : Electricity.Zero;
    }

    internal static string TempDir()
    {
      // The random name gives every call its own new, empty folder.
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      return dir;
    }
  }
}
