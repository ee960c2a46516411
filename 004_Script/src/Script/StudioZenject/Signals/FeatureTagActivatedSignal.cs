/*
 * Immutable signal payload naming the StudioFeatureTag that was activated, set once in the
 * constructor.
 */
using Script.Supports;
using Zenject;

namespace Script.StudioZenject.Signals
{
    public class FeatureTagActivatedSignal
    {
        public StudioFeatureTag FeatureTag { get; }

        public FeatureTagActivatedSignal(StudioFeatureTag featureTag)
        {
            FeatureTag = featureTag;
        }
    }
}
