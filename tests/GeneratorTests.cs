/*
 * Checks the generator patches through the game's tick. With no rain, a hybrid generator is capped
 * at the solar output and burns no fuel, and a disabled hybrid gets no output at all. Rain,
 * another prototype, a mod not yet initialized and a disposed mod all leave the stock fuel logic
 * in place. Each case loads the mod into its own ProtosDb and disposes it at the end.
 */
using System.Linq;
using HarmonyLib;
using Mafi;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core;
using Mafi.Core.Game;
using Mafi.Core.Prototypes;
using Xunit;

namespace MyPowerMOD.Tests
{
  public class GeneratorTests
  {
    private readonly ProtosDb m_protosDb = new ProtosDb();

    [Fact]
    public void InitializeAppliesThePatchesBeforeWhichFuelBurns()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb, initialize: false);
      var generator = Game.Generator(m_protosDb);
      // Before Initialize, a dry tick is stock: 150 kW comes from fuel, leaving 1000 - 150 = 850.
      Assert.Equal(new Electricity(150), Game.Tick(generator, 0));
      Assert.Equal(850, generator.Fuel);

      mod.Initialize(new DependencyResolver(Game.Weather), false);
      // Only methods with a patch owned by the mod's Harmony id are counted, so patches from other
      // owners don't change the count of 3.
      Assert.Equal(3, Harmony.GetAllPatchedMethods()
        .Count(m => Harmony.GetPatchInfo(m).Owners.Contains("com.evvanor.mypowermod.hybrid")));
    }

    [Fact]
    public void DryWeatherGivesTheSolarOutput()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb);
      var generator = Game.Generator(m_protosDb);
      Game.Weather.RainIntensity = Percent.Zero;
      // In dry weather the maximum is the 200 kW solar output, not the prototype's fuel output.
      Assert.Equal(HybridGeneratorData.SolarOutput, generator.GetCurrentMaxGeneration(out bool canGenerate));
      Assert.True(canGenerate);
    }

    [Fact]
    public void DryWeatherLeavesDisabledAndOtherGeneratorsOffSolar()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb);
      var disabled = Game.Generator(m_protosDb);
      disabled.IsEnabled = false;
      var other = Game.Generator(new ElectricityGeneratorFromProductProto(
        new Proto.ID("OtherGenerator"), "Other", "", new Electricity(300)));
      Game.Weather.RainIntensity = Percent.Zero;

      // The disabled hybrid gets zero with canGenerate false. The other prototype keeps its 300 kW
      // maximum and burns fuel as stock.
      Assert.Equal(Electricity.Zero, disabled.GetCurrentMaxGeneration(out bool canGenerate));
      Assert.False(canGenerate);
      Assert.Equal(new Electricity(300), other.GetCurrentMaxGeneration(out canGenerate));
      Assert.Equal(new Electricity(150), Game.Tick(other, 0));
      Assert.Equal(850, other.Fuel);
    }

    [Fact]
    public void DryWeatherGeneratesWithoutFuel()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb);
      var generator = Game.Generator(m_protosDb);

      // A demand of 50 is under the 200 kW solar output, so 50 is generated and the fuel is
      // untouched. Usage is 50 / 200 = 25%, measured against the solar output, and the worked flag
      // and one animation step at that speed are still expected.
      Assert.Equal(new Electricity(50), Game.Tick(generator, 0, freeCapacity: 50));
      Assert.Equal(1000, generator.Fuel);
      Assert.Equal(Percent.FromRatio(1, 4), generator.CurrentFuelUsage);
      Assert.True(Traverse.Create(generator).Field<bool>("m_workedLastTrick").Value);
      Assert.Equal(1, generator.AnimationStatesProvider.StepsCount);
      Assert.Equal(Percent.FromRatio(1, 4), generator.AnimationStatesProvider.LastSpeed);

      // A demand of 300 is capped at the 200 kW solar output, so usage is 200 / 200 = 100%.
      Assert.Equal(HybridGeneratorData.SolarOutput, Game.Tick(generator, 0, freeCapacity: 300));
      Assert.Equal(Percent.FromRatio(1, 1), generator.CurrentFuelUsage);
    }

    [Fact]
    public void RainBurnsFuel()
    {
      using MyPowerMOD mod = Game.Load(m_protosDb);
      var generator = Game.Generator(m_protosDb);

      // At 40% rain the stock path runs: 150 of 500 kW, 150 / 500 = 30% usage, and 850 fuel left.
      Assert.Equal(new Electricity(150), Game.Tick(generator, 40));
      Assert.Equal(generator.Prototype.OutputElectricity, generator.GetCurrentMaxGeneration(out _));
      Assert.Equal(850, generator.Fuel);
      Assert.Equal(Percent.FromRatio(150, 500), generator.CurrentFuelUsage);
    }

    [Fact]
    public void DisposeRemovesThePatches()
    {
      // There is no using here because Dispose is called at once. A dry tick afterwards must burn
      // fuel as it did before the patches.
      MyPowerMOD mod = Game.Load(m_protosDb);
      mod.Dispose();
      var generator = Game.Generator(m_protosDb);

      Assert.Equal(new Electricity(150), Game.Tick(generator, 0));
      Assert.Equal(850, generator.Fuel);
    }
  }
}
