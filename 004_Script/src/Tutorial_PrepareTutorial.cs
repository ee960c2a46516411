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
        var models = Tutorial_Step.AllParts.Select(name => ModelLibrary.Instance.getModelForFileName(name)).ToList();
        while (models.Any(model => model != null && !model.IsFullyLoaded))
            yield return null;
        ProgressCircular.Hide();

        onComplete?.Invoke();
        Destroy(gameObject);
    }
}
