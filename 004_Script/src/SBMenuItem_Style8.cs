using UnityEngine;

/// <summary>
/// List entry that shows a check icon when it is the recorded choice.
/// </summary>
public class SBMenuItem_Style8 : SBMenuItem
{
    public void showIcon(string record)
    {
        transform.Find("icon")?.gameObject.SetActive(name == record);
    }
}
