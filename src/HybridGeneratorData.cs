using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;

namespace MyPowerMOD
{
  /// <summary>
  /// Registers the hybrid generator that HybridGeneratorPatches drives; its texts come from the
  /// translations.
  /// </summary>
  public sealed class HybridGeneratorData : IModData
  {
    /// <summary>Output in dry weather, when no fuel is burnt.</summary>
    public static readonly Electricity SolarOutput = new Electricity(200);
    /// <summary>Output in the rain, when the stock logic burns fuel.</summary>
    private static readonly Electricity s_fuelOutput = new Electricity(500);

    public void RegisterData(ProtoRegistrator registrator)
    {
      registrator.PrototypesDb.Add(new ElectricityGeneratorFromProductProto(
        new Proto.ID("MyPowerMOD_HybridGenerator"),
        ModTranslation.Get("HybridGenerator_Name"),
        ModTranslation.Get("HybridGenerator_Description"),
        s_fuelOutput));
    }
  }
}
