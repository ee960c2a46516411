/*
 * Overlays a highlight sprite on a UI widget. Instantiate loads the prefab, matches the widget's
 * size, draws the sprite above it and parents it to the widget. A static list tracks every live
 * copy so DestroyAll can remove them together.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tutorial_BlinkSprite : MonoBehaviour
{
    private static List<GameObject> objectList = new List<GameObject>();

    public static Tutorial_BlinkSprite Instantiate(UIWidget targetWidget)
    {
        GameObject blinkObject = Instantiate(Resources.Load("Tutorial/Tutorial_BlinkSprite")) as GameObject;
        Tutorial_BlinkSprite script = blinkObject.GetComponent<Tutorial_BlinkSprite>();

        script.GetComponent<UISprite>().width = targetWidget.width;
        script.GetComponent<UISprite>().height = targetWidget.height;
        // One depth above the target keeps the highlight drawn over that widget.
        script.GetComponent<UISprite>().depth = targetWidget.depth + 1;

        blinkObject.transform.SetParent(targetWidget.transform);
        blinkObject.transform.localScale = Vector3.one;
        blinkObject.transform.position = targetWidget.transform.position;

        objectList.Add(blinkObject);
        return script;
    }

    void OnDestroy()
    {
        // Removing on destroy keeps the static list limited to copies that still exist.
        objectList.Remove(gameObject);
    }

    public static void DestroyAll()
    {
        foreach (GameObject item in objectList)
        {
            Destroy(item);
        }
    }
}
