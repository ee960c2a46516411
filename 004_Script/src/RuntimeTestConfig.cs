/*
 * Holds the A/B test settings as one shared ScriptableSingleton asset; both ratios default to
 * 0.15, and the tester type stays TBD until RuntimeConfig.Awake copies one in.
 */
using Script.Preference;
using UnityEngine;

/// <summary>
/// Store the A/B test configuration.
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObjects/RuntimeTestConfig")]
public class RuntimeTestConfig : ScriptableSingleton<RuntimeTestConfig>{
    public bool enableABTest_Thumbnail;
    public enum ABTestOverwriteMethodT {
        ChangeRatio,
        NewTest
    }
    public ABTestOverwriteMethodT abTest_OverwriteMethod;
    public float abTest_ratio_A = 0.15f;
    public float abTest_ratio_B = 0.15f;
    public string abTest_VersionDate_Str = "0.0.0_0";
    public ABTestConfig.TesterTypeT testerType = ABTestConfig.TesterTypeT.TBD;
}
