using UnityEngine;

/// <summary>
/// Asks whether to start the tutorial; onSubmit gets true for start and false for skip.
/// </summary>
public class Tutorial_Start : MonoBehaviour
{
    public delegate void BoolDelegate(bool isStart);

    public BoolDelegate onSubmit;

    public UIButton m_Button_Start;
    public UIButton m_Button_Skip;

    public static Tutorial_Start Instantiate()
    {
        return Tutorial_Dialog.Create<Tutorial_Start>("Tutorial/Tutorial_Start");
    }

    private void Start()
    {
        EventDelegate.Add(m_Button_Start.onClick, () => onSubmit?.Invoke(true));
        EventDelegate.Add(m_Button_Skip.onClick, () =>
        {
            onSubmit?.Invoke(false);
            Destroy(gameObject);
        });
    }
}
