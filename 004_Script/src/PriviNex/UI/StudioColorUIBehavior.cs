using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// Shows one colour as a tile with its name; the colour finder beside it opens on demand.
    /// </summary>
    public class StudioColorUIBehavior : MonoBehaviour
    {
        [SerializeField] private ColorTile colorTile;
        [SerializeField] private UILabel colorLabel;
        [SerializeField] private GameObject colorFinder;

        private StudioColor _color;

        public StudioColor Color
        {
            get => _color;
            set
            {
                _color = value;
                if (colorTile)
                    colorTile.LDrawColorCode = value.LDrawColorCode;
                if (colorLabel)
                    colorLabel.text = value.ColorName;
            }
        }

        public string ColorStr => _color?.ColorName ?? "";

        public void CloseColorFinder()
        {
            if (colorFinder)
                colorFinder.SetActive(false);
        }
    }
}
