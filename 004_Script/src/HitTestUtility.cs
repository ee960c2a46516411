/*
 * Tests lines and rays against geometry. A line-plane intersection falls back to the line's end
 * point when there is no usable hit. A ray-triangle test serves both callers directly and the box
 * test, which runs it over twelve triangles built from eight corner vertices and returns on the
 * first hit. The box test discards the hit distance that each triangle test produces.
 */
using UnityEngine;

public class HitTestUtility
{
    // lineFrom 和 lineTo 是线上的两个点
    /*展示了计算线与平面交点的方法*/
    public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
    {
        // A point on the line is lineFrom + s*u, and setting Dot(pn, point - pOrigin) to zero
        // gives s = -Dot(pn, w) / Dot(pn, u). The values are computed into the two locals below.
        var u = lineTo - lineFrom;
        var w = lineFrom - pOrigin;

        var numerator = Vector3.Dot(pn, u);
        var denominator = -Vector3.Dot(pn, w);

        if (Mathf.Abs(numerator) < 0.0001f) /*线平行于平面或在平面上*/
            return lineTo;

        // For example, take plane origin (0,0,0) with normal (0,1,0), lineFrom (0,2,0) and lineTo
        // (0,1,0). Then u = (0,-1,0), w = (0,2,0) and s = -2 / -1 = 2, which gives the point
        // (0,0,0).
        var si = denominator / numerator; // 求 s 交点系数

        // A negative s puts the plane behind lineFrom, on the side away from lineTo. There is no
        // upper clamp, so s above 1 returns a point beyond lineTo.
        if (si < 0) /* lineTo 和 lineFrom 方向不同*/
            return lineTo;

        return lineFrom + si * u; // 线与面的交点
    }

    public static bool V3RayIntersectsBox(Ray ray, Vector3[] boundVertices)
    {
        float distance;
        // One three-slot buffer is refilled for each triangle, and the triangle test reads only
        // indices 0 to 2.
        var vertex = new Vector3[3];
        // boundVertices needs at least eight entries: 0-3 as one face loop and 4-7 as the opposite
        // face in matching order. Corners 0,1,2 and then 2,3,0 cover the first face.
        for (var i = 0; i < 3; i++) vertex[i] = boundVertices[i];

        if (V3RayIntersectsTriangle(ray, vertex, out distance)) return true;

        for (var i = 0; i < 3; i++) vertex[i] = boundVertices[(i + 2) % 4];

        if (V3RayIntersectsTriangle(ray, vertex, out distance)) return true;

        for (var i = 0; i < 3; i++) vertex[i] = boundVertices[i + 4];

        if (V3RayIntersectsTriangle(ray, vertex, out distance)) return true;

        for (var i = 0; i < 3; i++) vertex[i] = boundVertices[(i + 2) % 4 + 4];

        if (V3RayIntersectsTriangle(ray, vertex, out distance)) return true;

        // Each side face joins edge i to i+1 of the first face with the matching edge of the
        // second, using two triangles.
        for (var i = 0; i < 4; i++)
        {
            vertex[0] = boundVertices[i];
            vertex[1] = boundVertices[(1 + i) % 4];
            vertex[2] = boundVertices[4 + (i + 1) % 4];
            if (V3RayIntersectsTriangle(ray, vertex, out distance)) return true;

            vertex[0] = boundVertices[4 + (i + 1) % 4];
            vertex[1] = boundVertices[4 + i];
            vertex[2] = boundVertices[i % 4];
            if (V3RayIntersectsTriangle(ray, vertex, out distance)) return true;
        }

        return false;
    }

    // 光线和三角形相交只考虑正面。
    public static bool V3RayIntersectsTriangle(Ray ray, Vector3[] vertex, out float distance)
    {
        Vector3 edge1,
            edge2,
            tvec,
            pvec,
            qvec; // edge1，edge2为三角形边界向量，tvec，pvec，qvec是为了求交点参数而定义的矢量
        double det = 0;
        double invDet = 0;
        float u = 0;
        float v = 0;
        distance = -1;

        // The edges and pvec feed a barycentric test; det is the scalar triple product of the ray
        // direction and the two edges.
        edge1 = vertex[1] - vertex[0];
        edge2 = vertex[2] - vertex[0];
        pvec = Vector3.Cross(ray.direction, edge2);

        det = Vector3.Dot(edge1, pvec);

        // The bound is float.Epsilon, so only a det that is effectively zero, from a ray parallel
        // to the plane or a flat triangle, is rejected here.
        if (det > -1.401298464324817E-45 && det < 1.401298464324817E-45) return false; // 三角形退化为点或者线

        invDet = 1.0 / det;

        tvec = ray.origin - vertex[0];
        u = (float)(Vector3.Dot(tvec, pvec) * invDet); // u 即为重心坐标公式中的一个系数
        if (u < 0 || u > 1) return false;

        qvec = Vector3.Cross(tvec, edge1);

        // The point lies inside when u >= 0, v >= 0 and u + v <= 1.
        v = (float)(Vector3.Dot(ray.direction, qvec) * invDet);
        if (v < 0 || u + v > 1) return false; /*在三角形外*/

        // distance is the parameter along ray.direction and is not checked for sign before
        // returning true.
        distance = (float)(Vector3.Dot(edge2, qvec) * invDet);
        return true;
    }
}
