/*
 * Featured model item card whose data adds a button caption. The caption label is bound by
 * attribute-driven lookup and written along with the rest of the card on each UI update.
 */
using Newtonsoft.Json;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views {
    public interface IFeaturedItemViewComponent : IModelItemViewComponent<IFeaturedItemViewComponent.InitializationData> {
        /// <summary>
        /// Name and ButtonText compare as strings and Thumbnail through object.Equals. The hash
        /// combines the same three members, so equal values also hash equally.
        /// </summary>
        [System.Serializable]
        public struct InitializationData : IModelItemViewComponent<InitializationData>.IData,
            System.IEquatable<InitializationData> {
            public string Name { get; set; }

            /// <summary>
            /// Left out of JSON, so ToString shows only Name and ButtonText.
            /// </summary>
            [JsonIgnore]
            public Texture Thumbnail { get; set; }

            public string ButtonText { get; set; }

            public bool Equals(InitializationData other) {
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail) && ButtonText == other.ButtonText;
            }

            public override bool Equals(object obj) {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode() {
                return System.HashCode.Combine(Name, Thumbnail, ButtonText);
            }

            public override string ToString() {
                return JsonConvert.SerializeObject(this);
            }
        }
    }

    public class FeaturedItemViewComponent : ModelItemViewComponent<IFeaturedItemViewComponent.InitializationData>,
        IFeaturedItemViewComponent {
        [VisualElementReference]
        public Label ButtonLabel { get; private set; }

        public FeaturedItemViewComponent(
            VisualElement rootElement,
            IFeaturedItemViewComponent.InitializationData data,
            ITooltipService tooltipService) : base(rootElement, data, tooltipService) {
            // Fills properties marked VisualElementReference from rootElement; ButtonLabel is null
            // until this runs, and UpdateUI writes to it.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        protected override void UpdateUI() {
            base.UpdateUI();
            // Base fields are refreshed first, then the button caption.
            ButtonLabel.text = Data.ButtonText;
        }

        public new class Factory : PlaceholderFactory<IFeaturedItemViewComponent.InitializationData,
            FeaturedItemViewComponent> { }
    }
}
