/*
 * Starts and finishes the tutorial and steps backward or forward through it.
 */
using UnityEngine;
using Script.UI_Script.Toolkit;

namespace Script.Tutorial
{
    public interface ITutorialManager
    {
        void StartTutorial();
        void Finish();
        void GoToPreviousTutorial();
        void GoToNextTutorial();
    }
}
