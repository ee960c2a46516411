using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// The panel that applies the suggested colours to all selected rows at once; its apply
    /// button calls Apply.
    /// </summary>
    public class ColorValidatorGroupApplyUIBehaviour : MonoBehaviour
    {
        [SerializeField] private UILabel infoLabel;
        [SerializeField] private UILabel colorsLabel;

        public event Action OnApply;

        public void Apply() => OnApply?.Invoke();

        public void Open() => gameObject.SetActive(true);

        public void Close() => gameObject.SetActive(false);

        public void Clear()
        {
            SetInfoText(0);
            SetColors(new List<StudioColor>());
        }

        public void SetInfoText(int selectedCount)
        {
            infoLabel.text = $"{selectedCount} selected";
        }

        public void SetColors(List<StudioColor> colors)
        {
            colorsLabel.text = string.Join(", ", colors.ConvertAll(c => c.ColorName));
        }
    }
}
