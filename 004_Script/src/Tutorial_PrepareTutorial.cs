using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loads the parts of the snail tutorial before it starts, with a spinner, so the steps can lay
/// them out at once; onComplete runs when all are loaded.
/// </summary>
public class Tutorial_PrepareTutorial : MonoBehaviour
{
    public delegate void VoidDelegate();

    public VoidDelegate onComplete;

    public static Tutorial_PrepareTutorial Instantiate()
    {
        return new GameObject("Tutorial_PrepareTutorial").AddComponent<Tutorial_PrepareTutorial>();
    }

    private IEnumerator Start()
    {
        ProgressCircular.Show("Preparing...");
        // isModelLoaded starts loading a part not loaded yet; a part the library lacks is not waited for.
        var names = Tutorial_Step.AllParts.Where(name => LDrawPathLibrary.Instance.getPartPath(name) != null).ToList();
        while (names.Any(name => !ModelLibrary.Instance.isModelLoaded(name)))
            yield return null;
        ProgressCircular.Hide();

        onComplete?.Invoke();
        Destroy(gameObject);
    }
}
