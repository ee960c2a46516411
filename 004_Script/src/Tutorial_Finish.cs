using UnityEngine;

/// <summary>
/// The last tutorial screen; onSubmit runs when it is closed.
/// </summary>
public class Tutorial_Finish : MonoBehaviour
{
    public delegate void VoidDelegate();

    public VoidDelegate onSubmit;

    public UIButton m_Button_Okay;

    public static Tutorial_Finish Instantiate()
    {
        return Tutorial_Dialog.Create<Tutorial_Finish>("Tutorial/Tutorial_Finish");
    }

    private void Start()
    {
        EventDelegate.Add(m_Button_Okay.onClick, () => onSubmit?.Invoke());
    }
}
