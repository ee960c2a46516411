using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// A check box that tells its listeners when it is toggled.
    /// </summary>
    public class CheckBoxUIBehaviour : MonoBehaviour
    {
        public bool IsChecked { get; private set; }

        public event CheckBoxDelegate OnToggled;

        void OnClick()
        {
            IsChecked = !IsChecked;
            OnToggled?.Invoke(this);
        }
    }
}
