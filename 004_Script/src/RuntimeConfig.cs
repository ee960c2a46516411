using Script.Preference;
using UnityEngine;

/// <summary>
/// On Awake, reads the tester type from A/B testing temp data and copies it to the RuntimeTestConfig.
/// </summary>
public class RuntimeConfig : MonoBehaviour{
    /// <summary>
    /// Scriptable object that stores the testerType data.
    /// </summary>
    public ScriptableObject runtimeTestConfig;

    /// <summary>
    /// Copy the testerType flag from A/B test config to the Scriptable object.
    /// The scriptable object is not serialized that it resets to the default value on exit.
    /// </summary>
    void Awake() {
        // Getting Instance creates a non-saved asset if none is loaded, so the tester type resets
        // every run.
        var config = RuntimeTestConfig.Instance;
        Preferences.Instance.ABTestConfig.AssignTesterType(config);
        // AssignTesterType runs first so TesterType is settled before it is copied.
        config.testerType = Preferences.Instance.ABTestConfig.TesterType;
    }
}
