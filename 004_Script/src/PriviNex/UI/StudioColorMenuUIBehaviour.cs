using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// The colour menu of one part; it shows the part it is for.
    /// </summary>
    public class StudioColorMenuUIBehaviour : MonoBehaviour
    {
        [SerializeField] private UILabel modelLabel;

        private LDrawModel _model;

        public LDrawModel Model
        {
            get => _model;
            set
            {
                _model = value;
                if (modelLabel)
                    modelLabel.text = value?.ModelName ?? "";
            }
        }
    }
}
