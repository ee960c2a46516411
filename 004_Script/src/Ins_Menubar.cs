/*
 * Enables the Arrange and View menus at full opacity only in page design mode. In any other mode
 * it disables them and dims them to half opacity. The check runs every frame.
 */
using UnityEngine;

public class Ins_Menubar : MonoBehaviour
{
    public Collider m_Collider_Arrange;
    public Collider m_Collider_View;

    public UIWidget m_Widget_Arrange;
    public UIWidget m_Widget_View;

    void Start()
    {
        // Applies the state once at start, so the menus are correct before the first frame update.
        Update();
    }

    void Update()
    {
        // Until the mode manager exists, the menus keep whatever state they already have.
        if (InstructionModeUIManager.Current == null)
            return;

        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
        {
            m_Collider_Arrange.enabled = true;
            m_Collider_View.enabled = true;

            m_Widget_Arrange.alpha = 1F;
            m_Widget_View.alpha = 1F;
        }
        else
        {
            m_Collider_Arrange.enabled = false;
            m_Collider_View.enabled = false;

            m_Widget_Arrange.alpha = 0.5F;
            m_Widget_View.alpha = 0.5F;
        }
    }
}
