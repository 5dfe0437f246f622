/*
 * Unity component that plays a deploy or retract animation on the generator's Animator. It tracks
 * whether the drone is deployed, so repeated calls in the same direction do nothing. Awake and
 * DetectParameters work out which trigger or float parameters the current controller offers.
 * PlayDeploy and PlayRetract then pick, in order, the separate controllers cached by
 * HybridGeneratorPatches, a trigger, a float, or playing a state by name.
 */
using Mafi;
using UnityEngine;

namespace MyPowerMOD
{
  public class SolarDroneAnimController : MonoBehaviour
  {
    private Animator _animator;
    private bool _isDeployed;
    private bool _useFloatParam;
    private bool _useTriggerParam;
    private string _deployParam;
    private string _retractParam;

    /// <summary>
    /// Runs when the component is created; with no Animator or no controller, no parameters are
    /// detected and only the by-name fallback remains.
    /// </summary>
    private void Awake()
    {
      _animator = GetComponent<Animator>();
      if (_animator == null)
      {
        Log.Warning("[MyPowerMOD] SolarDroneAnimController.Awake: Animator not found on " + gameObject.name);
        return;
      }
      if (_animator.runtimeAnimatorController == null)
      {
        Log.Warning("[MyPowerMOD] Awake: Animator has no runtimeAnimatorController!");
        return;
      }
      DetectParameters();
    }

    /// <summary>
    /// Trigger names are accepted in two spellings, and deploy and retract each keep the last
    /// matching parameter found.
    /// </summary>
    private void DetectParameters()
    {
      var count = _animator.parameterCount;
      for (var i = 0; i < count; i++)
      {
        var param = _animator.GetParameter(i);
        if (param.type == AnimatorControllerParameterType.Trigger)
        {
          var name = param.name;
          if (name == "DeployTrigger" || name == "Deploy")
          {
            _deployParam = name;
            _useTriggerParam = true;
          }
          else if (name == "RetractTrigger" || name == "Retract")
          {
            _retractParam = name;
            _useTriggerParam = true;
          }
        }
        else if (param.type == AnimatorControllerParameterType.Float)
        {
          // "Deploy" counts as a float only if it is not a trigger; a float drives both
          // directions, 1 for deploy and 0 for retract, and is not taken once triggers are found.
          if (!_useTriggerParam && (param.name == "Blend" || param.name == "Deploy"))
          {
            _deployParam = param.name;
            _useFloatParam = true;
          }
        }
      }
    }

    public void PlayDeploy()
    {
      // A second deploy while already deployed returns before touching the Animator.
      if (_isDeployed) return;
      if (_animator == null)
      {
        Log.Warning("[MyPowerMOD] PlayDeploy: Animator is null.");
        // Marked deployed anyway so that a later PlayRetract can clear the flag.
        _isDeployed = true;
        return;
      }
      if (!_animator.enabled) _animator.enabled = true;

      var played = false;

      // 优先用独立控制器（伞形起降站的 Deploy 动画）
      if (HybridGeneratorPatches.CachedDeployController != null && HybridGeneratorPatches.CachedRetractController != null)
      {
        // Parameters are detected again after each switch so that the trigger and float paths
        // match the new controller.
        if (_animator.runtimeAnimatorController != HybridGeneratorPatches.CachedDeployController)
        {
          _animator.runtimeAnimatorController = HybridGeneratorPatches.CachedDeployController;
          DetectParameters();
        }
        // Restarts layer 0 at normalized time 0 so the swapped controller plays from its
        // beginning.
        _animator.Play(0, 0, 0f);
        played = true;
      }
      else if (_animator.runtimeAnimatorController == null)
      {
        Log.Warning("[MyPowerMOD] PlayDeploy: No controller and no separate controller cached.");
      }
      else if (_useTriggerParam && !string.IsNullOrEmpty(_deployParam))
      {
        _animator.SetTrigger(_deployParam);
        played = true;
      }
      else if (_useFloatParam && !string.IsNullOrEmpty(_deployParam))
      {
        _animator.SetFloat(_deployParam, 1f);
        played = true;
      }

      // Reached when no path above played, including the missing-controller case, so a state named
      // "Deploy" is tried directly.
      if (!played)
      {
        _animator.Play("Deploy", 0, 0f);
      }
      // Set whichever path ran, so the next PlayDeploy is a no-op until a retract.
      _isDeployed = true;
    }

    public void PlayRetract()
    {
      // Mirrors PlayDeploy: a retract only happens after a deploy has set the flag.
      if (!_isDeployed) return;
      if (_animator == null)
      {
        Log.Warning("[MyPowerMOD] PlayRetract: Animator is null.");
        _isDeployed = false;
        return;
      }
      if (!_animator.enabled) _animator.enabled = true;

      var played = false;

      if (HybridGeneratorPatches.CachedDeployController != null && HybridGeneratorPatches.CachedRetractController != null)
      {
        if (_animator.runtimeAnimatorController != HybridGeneratorPatches.CachedRetractController)
        {
          _animator.runtimeAnimatorController = HybridGeneratorPatches.CachedRetractController;
          // The retract controller gets its parameters detected as well, so a later trigger or
          // float path reflects it.
          DetectParameters();
        }
        _animator.Play(0, 0, 0f);
        played = true;
      }
      else if (_animator.runtimeAnimatorController == null)
      {
        Log.Warning("[MyPowerMOD] PlayRetract: No controller and no separate controller cached.");
      }
      else if (_useTriggerParam && !string.IsNullOrEmpty(_retractParam))
      {
        _animator.SetTrigger(_retractParam);
        played = true;
      }
      else if (_useFloatParam && !string.IsNullOrEmpty(_deployParam))
      {
        _animator.SetFloat(_deployParam, 0f);
        played = true;
      }

      if (!played)
      {
        // Like the deploy fallback, this is reached whenever no earlier path played, and it tries
        // a state named "Retract".
        _animator.Play("Retract", 0, 0f);
      }
      _isDeployed = false;
    }

    public bool IsDeployed => _isDeployed;
  }
}
