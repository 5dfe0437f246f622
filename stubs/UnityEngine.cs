// Stand-in for UnityEngine, which is not on these machines: only the members that the mod, the
// example and the tests call, doing plain work in place of the engine.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  /// <summary>Every object made is kept, so that Resources finds the loaded ones.</summary>
  public class Object
  {
    internal static readonly List<Object> s_all = new List<Object>();
    public string name;

    public Object()
    {
      s_all.Add(this);
    }

    public static void Destroy(Object obj)
    {
      s_all.Remove(obj);
    }
  }

  public static class Resources
  {
    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
      return Object.s_all.OfType<T>().ToArray();
    }
  }

  public class GameObject : Object
  {
    private readonly List<Component> m_components = new List<Component>();

    public GameObject(string name)
    {
      this.name = name;
    }

    /// <summary>Runs the new component's Awake at once, as the engine does.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
      T component = new T { gameObject = this };
      m_components.Add(component);
      typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        ?.Invoke(component, null);
      return component;
    }

    public T GetComponent<T>()
    {
      return m_components.OfType<T>().FirstOrDefault();
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }

    public T GetComponent<T>()
    {
      return gameObject.GetComponent<T>();
    }
  }

  public class Behaviour : Component
  {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour
  {
  }

  public enum AnimatorControllerParameterType
  {
    Float,
    Trigger,
  }

  public class AnimatorControllerParameter
  {
    public string name;
    public AnimatorControllerParameterType type;
  }

  public class RuntimeAnimatorController : Object
  {
    public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
  }

  public class Animator : Behaviour
  {
    public RuntimeAnimatorController runtimeAnimatorController;
    /// <summary>What the animator was last told to play, for the example and the tests to read.</summary>
    public string LastPlayed;

    public int parameterCount => runtimeAnimatorController?.parameters.Length ?? 0;

    public AnimatorControllerParameter GetParameter(int index)
    {
      return runtimeAnimatorController.parameters[index];
    }

    public void SetTrigger(string name)
    {
      LastPlayed = "trigger " + name;
    }

    public void SetFloat(string name, float value)
    {
      LastPlayed = "float " + name + " = " + value;
    }

    public void Play(int stateNameHash, int layer, float normalizedTime)
    {
      LastPlayed = "state " + stateNameHash + " of " + runtimeAnimatorController?.name;
    }

    public void Play(string stateName, int layer, float normalizedTime)
    {
      LastPlayed = "state " + stateName;
    }
  }

  /// <summary>The stand-in's bundle file is text naming one animator controller a line.</summary>
  public class AssetBundle : Object
  {
    private static readonly HashSet<string> s_loadedPaths = new HashSet<string>();
    private string m_path;
    private string[] m_assetNames;

    /// <summary>As in the engine, a file that is loaded and not yet unloaded can't load again.</summary>
    public static AssetBundle LoadFromFile(string path)
    {
      if (!File.Exists(path) || !s_loadedPaths.Add(path)) return null;
      return new AssetBundle { m_path = path, m_assetNames = File.ReadAllLines(path) };
    }

    /// <summary>Frees the file; the assets already loaded from it stay.</summary>
    public void Unload(bool unloadAllLoadedObjects)
    {
      s_loadedPaths.Remove(m_path);
    }

    public T LoadAsset<T>(string name) where T : Object, new()
    {
      return m_assetNames.Contains(name) ? new T { name = name } : null;
    }
  }
}
