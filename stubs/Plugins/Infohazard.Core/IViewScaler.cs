// Stand-in for the Infohazard.Core asset: the hook through which an asset sets a UI panel's own scale.
using UnityEngine.UIElements;

namespace Infohazard.Core
{
    public interface IViewScaler
    {
        bool CalculateCustomScaleFactor(out float scale, out PanelScaleMode scaleMode);
    }
}
