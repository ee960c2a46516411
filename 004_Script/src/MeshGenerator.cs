/*
 * Collects LDrawModel objects from any thread through a lock-guarded queue and drains it on the
 * Unity main thread, at most 100 per frame. For each model it reads the three mesh properties,
 * then drops the model's raw arrays for every mesh field that is set. Current points to the live
 * component from Start until OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MeshGenerator : MonoBehaviour
{
    private Queue<LDrawModel> waitingQueue;
    public static MeshGenerator Current;

    /// <summary>
    /// Static, so every instance shares this lock guarding the queue.
    /// </summary>
    public static object _lockRoot = new object();


    /// <summary>
    /// Needs Start to have run first, because the queue is created there and is null before it.
    /// </summary>
    public void Add(LDrawModel model)
    {
        lock (_lockRoot)
        {
            waitingQueue.Enqueue(model);
        }
    }

    void Start()
    {
        waitingQueue = new Queue<LDrawModel>();
        MeshGenerator.Current = this;
    }

    void Update()
    {
        var count = 0;
        while (true)
        {
            // Caps work at 100 models per frame; the rest stay queued for later frames.
            if (count >= 100)
                break;
            count++;
            LDrawModel model;
            // Only the dequeue is locked, so Add is not blocked while a model is processed.
            lock (_lockRoot)
            {
                if (waitingQueue.Count == 0)
                    break;
                model = waitingQueue.Dequeue();
            }
            // The properties are read before the field checks below, which test the lowercase mesh
            // fields.
            var mesh3 = model.MeshForFace;
            var mesh = model.MeshForEdge;
            var mesh2 = model.MeshForColoredFace;
            // A mesh's source arrays are released only when that mesh field is non-null; otherwise
            // they stay on the model.
            if (model.meshForEdge != null)
            {
                if (model.m_vertexArray_edge != null)
                {
                    model.m_vertexArray_edge = null;
                }
                if (model.m_indexArray_edge != null)
                {
                    model.m_indexArray_edge = null;
                }
            }
            if (model.meshForFace != null)
            {
                if (model.m_vertexArray_face != null)
                {
                    model.m_vertexArray_face = null;
                }
                if (model.m_indexArray_face != null)
                {
                    model.m_indexArray_face = null;
                }
                if (model.m_uvArray_face != null)
                {
                    model.m_uvArray_face = null;
                }
                if (model.m_textureUVArray_face != null)
                {
                    model.m_textureUVArray_face = null;
                }
            }
            if (model.meshForColoredFace != null)
            {
                if (model.m_vertexArray_coloredface != null)
                {
                    model.m_vertexArray_coloredface = null;
                }
                if (model.m_indexArray_coloredface != null)
                {
                    model.m_indexArray_coloredface = null;
                }
                if (model.m_colorArray_coloredface != null)
                {
                    model.m_colorArray_coloredface = null;
                }
                if (model.m_uvArray_coloredface != null)
                {
                    model.m_uvArray_coloredface = null;
                }
            }
        }

    }
    void OnDestroy()
    {
        MeshGenerator.Current = null;
    }
}
