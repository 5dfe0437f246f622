// Stand-in for the game's Mafi types, as the game is not on these machines: only the members that the
// mod, the example and the tests call, doing plain work in place of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Prototypes;

namespace Mafi
{
  public static class Log
  {
    public static void Warning(string message)
    {
      Console.WriteLine("Warning: " + message);
    }
  }

  public readonly struct Option<T>
  {
    public static readonly Option<T> None = default;
  }

  /// <summary>A ratio, where 1 is 100%.</summary>
  public readonly record struct Percent(float Ratio)
  {
    public static readonly Percent Zero = default;

    public bool IsZero => Ratio == 0;

    public static Percent FromRatio(int numerator, int denominator)
    {
      return new Percent((float) numerator / denominator);
    }

    public override string ToString() => (Ratio * 100).ToString("0.##") + "%";
  }

  public readonly struct VersionSlim
  {
  }
}

namespace Mafi.Collections
{
  public class Dict<TKey, TValue> : Dictionary<TKey, TValue>
  {
  }
}

namespace Mafi.Localization
{
  public class LangInfo
  {
    public string CultureInfoId;
  }

  /// <summary>The host sets the game's language here.</summary>
  public static class LocalizationManager
  {
    public static LangInfo CurrentLangInfo;
  }
}

namespace Mafi.Core
{
  /// <summary>Power in kW.</summary>
  public readonly record struct Electricity(int Value)
  {
    public static readonly Electricity Zero = default;

    public override string ToString() => Value + " kW";
  }
}

namespace Mafi.Core.Prototypes
{
  public class Proto
  {
    public readonly record struct ID(string Value);

    public Proto(ID id)
    {
      Id = id;
    }

    public ID Id { get; }
  }

  public class ProtosDb
  {
    private readonly Dictionary<Proto.ID, Proto> m_protos = new Dictionary<Proto.ID, Proto>();

    public void Add(Proto proto)
    {
      m_protos.Add(proto.Id, proto);
    }

    public T Get<T>(Proto.ID id) where T : Proto
    {
      return m_protos.TryGetValue(id, out Proto proto) ? proto as T : null;
    }
  }
}

namespace Mafi.Core.Entities
{
  public readonly record struct EntityId(int Value);

  public interface IEntity
  {
    EntityId Id { get; }
  }
}

namespace Mafi.Core.Environment
{
  public interface IWeatherManager
  {
    Percent RainIntensity { get; }
  }

  /// <summary>The game's weather; the host sets the rain.</summary>
  public class WeatherManager : IWeatherManager
  {
    public Percent RainIntensity { get; set; }
  }
}

namespace Mafi.Core.Game
{
  public class DependencyResolverBuilder
  {
  }

  /// <summary>Resolves to the instances that the host hands it.</summary>
  public class DependencyResolver
  {
    private readonly object[] m_instances;

    public DependencyResolver(params object[] instances)
    {
      m_instances = instances;
    }

    public T Resolve<T>()
    {
      return m_instances.OfType<T>().First();
    }
  }
}

namespace Mafi.Core.Mods
{
  /// <summary>The steps that the host calls on a mod, in this order.</summary>
  public interface IMod
  {
    void RegisterPrototypes(ProtoRegistrator registrator);
    void RegisterDependencies(Game.DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool gameWasLoaded);
    void EarlyInit(Game.DependencyResolver resolver);
    void Initialize(Game.DependencyResolver resolver, bool gameWasLoaded);
  }

  public interface IModData
  {
    void RegisterData(ProtoRegistrator registrator);
  }

  public interface IConfig
  {
  }

  public class ModManifest
  {
    public ModManifest(string rootDirectoryPath)
    {
      RootDirectoryPath = rootDirectoryPath;
    }

    public string RootDirectoryPath { get; }
  }

  public class ModJsonConfig
  {
    public ModJsonConfig(IMod mod)
    {
    }
  }

  public class ProtoRegistrator
  {
    public ProtoRegistrator(ProtosDb prototypesDb)
    {
      PrototypesDb = prototypesDb;
    }

    public ProtosDb PrototypesDb { get; }

    public void RegisterData<T>() where T : IModData, new()
    {
      new T().RegisterData(this);
    }
  }
}

namespace Mafi.Base.Prototypes.Machines.PowerGenerators
{
  public class ElectricityGeneratorFromProductProto : Proto
  {
    public ElectricityGeneratorFromProductProto(ID id, string name, string description, Electricity outputElectricity)
      : base(id)
    {
      Name = name;
      Description = description;
      OutputElectricity = outputElectricity;
    }

    public string Name { get; }
    public string Description { get; }
    /// <summary>Output while burning fuel.</summary>
    public Electricity OutputElectricity { get; }
  }

  public class AnimationStatesProvider
  {
    public int StepsCount { get; private set; }
    public Percent LastSpeed { get; private set; }

    public void Step(Percent speed, Percent offset)
    {
      StepsCount++;
      LastSpeed = speed;
    }
  }

  /// <summary>
  /// A generator burning fuel: one unit of fuel gives 1 kW for one tick.
  /// </summary>
  public class ElectricityGeneratorFromProduct : IEntity
  {
    private bool m_workedLastTrick;

    public ElectricityGeneratorFromProduct(EntityId id, ElectricityGeneratorFromProductProto prototype)
    {
      Id = id;
      Prototype = prototype;
    }

    public EntityId Id { get; }
    public ElectricityGeneratorFromProductProto Prototype { get; }
    public bool IsEnabled { get; set; } = true;
    /// <summary>Fuel in store, which the host fills.</summary>
    public int Fuel { get; set; }
    public Percent CurrentFuelUsage { get; private set; }
    public AnimationStatesProvider AnimationStatesProvider { get; } = new AnimationStatesProvider();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Electricity GetCurrentMaxGeneration(out bool canGenerate)
    {
      canGenerate = IsEnabled && Fuel > 0;
      return Prototype.OutputElectricity;
    }

    /// <summary>Generates what is asked up to the maximum and the fuel in store, and burns it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Electricity GenerateAsMuchAs(Electricity freeCapacity, Electricity currentMaxGeneration)
    {
      int generated = Math.Min(Math.Min(freeCapacity.Value, currentMaxGeneration.Value), Fuel);
      Fuel -= generated;
      CurrentFuelUsage = Percent.FromRatio(generated, Prototype.OutputElectricity.Value);
      m_workedLastTrick = generated > 0;
      AnimationStatesProvider.Step(CurrentFuelUsage, Percent.Zero);
      return new Electricity(generated);
    }
  }
}

namespace Mafi.Unity.Entities
{
  public class EntityMb : UnityEngine.MonoBehaviour
  {
    protected IEntity m_entity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(IEntity entity)
    {
      m_entity = entity;
    }
  }
}

namespace Mafi.Unity.Entities.Static
{
  public class StaticEntityMb : EntityMb
  {
    public IEntity Entity => m_entity;
  }
}
