/*
 * Factories for single-step tweens on UI Toolkit elements. Each lambda lerps between the given
 * endpoints by the step's progress and writes the element's translation, opacity or scale.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Animation
{
    public static class UIToolkitTweens
    {
        public static TweenBuilder AnimateTranslation(VisualElement element, Vector2 from, Vector2 to, float duration)
        {
            return new TweenBuilder(duration, p => element.transform.position = Vector2.Lerp(from, to, p));
        }

        public static TweenBuilder AnimateOpacity(VisualElement element, float from, float to, float duration)
        {
            return new TweenBuilder(duration, p => element.style.opacity = Mathf.Lerp(from, to, p));
        }

        /// <summary>
        /// With no start scale, the element scales from the scale it has when the step begins.
        /// </summary>
        public static TweenBuilder AnimateScale(VisualElement element, Vector2? from, Vector2 to, float duration)
        {
            return new TweenBuilder(duration, p =>
            {
                // The captured from is filled on the first applied frame and then kept. Playing
                // the same builder again, or its reversed leg in PingPong, reuses that first
                // captured scale.
                from ??= element.transform.scale;
                element.transform.scale = new Vector3(Mathf.Lerp(from.Value.x, to.x, p), Mathf.Lerp(from.Value.y, to.y, p), 1f);
            });
        }

        /// <summary>
        /// Uniform scale: each value is used for both axes, and a start scale is always given.
        /// </summary>
        public static TweenBuilder AnimateScale(VisualElement element, float from, float to, float duration)
        {
            return AnimateScale(element, Vector2.one * from, Vector2.one * to, duration);
        }
    }
}
