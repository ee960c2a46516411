using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The page's layer of components whose drawing order follows their depth: it knows its depth
/// controllers and orders their widgets.
/// </summary>
public class DepthControlRoot : MonoBehaviour
{
    private readonly List<DepthController> m_controllers = new List<DepthController>();

    public List<DepthController> Controllers => m_controllers;

    public void Add(DepthController controller)
    {
        if (!m_controllers.Contains(controller))
            m_controllers.Add(controller);
    }

    public void Remove(DepthController controller)
    {
        m_controllers.Remove(controller);
    }

    public void Recalculate()
    {
        m_controllers.RemoveAll(x => x == null);
        m_controllers.Sort((a, b) => a.Depth - b.Depth);
        foreach (var controller in m_controllers)
            controller.Refresh();
    }
}
