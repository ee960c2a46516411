// Stand-in for the cakeslice Outline Effect asset: plain components that keep their outline settings; nothing is drawn.
using UnityEngine;

namespace cakeslice
{
    public class OutlineEffect : MonoBehaviour
    {
        public static OutlineEffect Instance { get; private set; }

        public float lineThickness;
        public Color lineColor0;
        public bool cornerOutlines;
        public bool IsActivated;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    public class Outline : MonoBehaviour
    {
        public bool eraseRenderer;
    }

    public class ThickEdgeEffect : MonoBehaviour
    {
        public static float lineThickness = 1.0f;
    }
}
