// Does the game's part for the mod. Arguments: the game's language, the free capacity in kW, then
// the rain intensity in % of each tick.
using System;
using System.Linq;
using Mafi;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Environment;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Localization;
using Mafi.Unity.Entities.Static;
using MyPowerMOD;
using UnityEngine;

// Runs the mod through the steps a host would: set the language and weather, register prototypes
// and dependencies, early-init, then initialize. It then prints the registered generator's texts
// and builds one generator entity with a view. For each rain value it sets the shared weather,
// asks for the maximum output and generates up to the free capacity, printing output, fuel and
// animation state.
LocalizationManager.CurrentLangInfo = new LangInfo { CultureInfoId = args[0] };
Electricity freeCapacity = new Electricity(int.Parse(args[1]));
WeatherManager weather = new WeatherManager();
ProtosDb protosDb = new ProtosDb();
DependencyResolver resolver = new DependencyResolver(weather);

// The mod's folder is this program's output, where translations/ is copied.
IMod mod = new MyPowerMOD.MyPowerMOD(new ModManifest(AppContext.BaseDirectory));
mod.RegisterPrototypes(new ProtoRegistrator(protosDb));
mod.RegisterDependencies(new DependencyResolverBuilder(), protosDb, false);
mod.EarlyInit(resolver);
mod.Initialize(resolver, false);

var proto = protosDb.Get<ElectricityGeneratorFromProductProto>(new Proto.ID("MyPowerMOD_HybridGenerator"));
Console.WriteLine(proto.Name + ": " + proto.Description);

// The game's loaded controller, and one generator with its view.
new RuntimeAnimatorController
{
  // Every Object records itself when constructed, so Resources can find this controller later even
  // though nothing holds it.
  name = "trigger mechanism Variant",
  parameters = new[]
  {
    new AnimatorControllerParameter { name = "Deploy", type = AnimatorControllerParameterType.Trigger },
    new AnimatorControllerParameter { name = "Retract", type = AnimatorControllerParameterType.Trigger },
  },
};
var generator = new ElectricityGeneratorFromProduct(new EntityId(1), proto) { Fuel = 1000 };
GameObject view = new GameObject("HybridGenerator");
Animator animator = view.AddComponent<Animator>();
view.AddComponent<StaticEntityMb>().Initialize(generator);

foreach (string rain in args.Skip(2))
{
  // An argument of "30" becomes 30%.
  weather.RainIntensity = Percent.FromRatio(int.Parse(rain), 100);
  Electricity max = generator.GetCurrentMaxGeneration(out bool canGenerate);
  // When generation isn't possible, nothing is asked of the generator and the output is zero.
  Electricity generated = canGenerate ? generator.GenerateAsMuchAs(freeCapacity, max) : Electricity.Zero;
  // The "?." prints an empty value when the view has no SolarDroneAnimController.
  Console.WriteLine("rain " + weather.RainIntensity + ": max " + max + ", generated " + generated
    + ", fuel usage " + generator.CurrentFuelUsage + ", fuel left " + generator.Fuel
    + ", deployed " + view.GetComponent<SolarDroneAnimController>()?.IsDeployed
    + ", played " + animator.LastPlayed);
}
((IDisposable) mod).Dispose();
