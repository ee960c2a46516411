/*
 * Zenject factory that creates a StepList_ReferenceImageItem from a Transform argument.
 */
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RightPanel.StepList
{
    public class StepList_ReferenceImageItem_Factory : PlaceholderFactory<Transform, StepList_ReferenceImageItem>
    {
    }
}
