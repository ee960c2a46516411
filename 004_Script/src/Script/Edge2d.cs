/*
 * Tests two screen-space segments for crossing by means of orientation signs. Cross gives the side
 * on which a point lies relative to a directed segment, and OnSegment checks a point against a
 * segment's bounding box.
 */
using UnityEngine;

namespace Script
{
    /// <summary>
    /// A line segment in screen space.
    /// </summary>
    public struct Edge2d
    {
        public Vector2 v0;
        public Vector2 v1;

        /// <summary>
        /// True when the two segments cross or touch.
        /// </summary>
        public static bool isIntersecting(Edge2d a, Edge2d b)
        {
            // d1 and d2 are the sides of a's ends relative to line b, and d3 and d4 are the sides
            // of b's ends relative to line a.
            float d1 = Cross(b.v0, b.v1, a.v0), d2 = Cross(b.v0, b.v1, a.v1);
            float d3 = Cross(a.v0, a.v1, b.v0), d4 = Cross(a.v0, a.v1, b.v1);
            // Strictly opposite signs on both pairs mean a proper crossing. For a (0,0)-(2,2) and
            // b (0,2)-(2,0), d1 = -4 and d2 = 4.
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;
            // Otherwise, a zero sign together with the point lying inside the other segment's box
            // counts as touching.
            return (d1 == 0 && OnSegment(b, a.v0)) || (d2 == 0 && OnSegment(b, a.v1))
                || (d3 == 0 && OnSegment(a, b.v0)) || (d4 == 0 && OnSegment(a, b.v1));
        }

        private static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        private static bool OnSegment(Edge2d e, Vector2 p) =>
            p.x >= Mathf.Min(e.v0.x, e.v1.x) && p.x <= Mathf.Max(e.v0.x, e.v1.x)
            && p.y >= Mathf.Min(e.v0.y, e.v1.y) && p.y <= Mathf.Max(e.v0.y, e.v1.y);
    }
}
