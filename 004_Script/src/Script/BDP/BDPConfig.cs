/*
 * Holds editor-authored settings as a ScriptableObject asset, created from the Studio/Config menu:
 * palette, bubble, submit toggles, intro dialog and submission URL.
 */
using UnityEngine;

namespace Script.BDP
{
    [CreateAssetMenu(fileName = "BDP Config",menuName = "Studio/Config/BDPConfig")]
    public class BDPConfig : ScriptableObject
    {
        public string BDPPaletteName;
        public string BubbleID;
        public string BubbleText;
        public bool EnableSubmitBubble;
        public bool EnableSubmitButton;
        public string IntroductionPopUpDialogID;
        public string SubmissionURL;
    }
}
