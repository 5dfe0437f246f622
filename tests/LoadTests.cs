/*
 * Checks that loading the mod without Initialize already registers the hybrid prototype with its
 * English texts and with a nonzero fuel output that differs from the solar output.
 */
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core;
using Mafi.Core.Prototypes;
using Xunit;

namespace MyPowerMOD.Tests
{
  public class LoadTests
  {
    [Fact]
    public void RegistersTheGeneratorWithTranslatedTexts()
    {
      ProtosDb protosDb = new ProtosDb();
      Game.Load(protosDb, initialize: false);

      var proto = protosDb.Get<ElectricityGeneratorFromProductProto>(Game.HybridId);
      Assert.Equal("Hybrid Generator", proto.Name);
      Assert.StartsWith("Runs on solar power", proto.Description);
      Assert.NotEqual(HybridGeneratorData.SolarOutput, proto.OutputElectricity);
      Assert.NotEqual(Electricity.Zero, proto.OutputElectricity);
    }
  }
}
