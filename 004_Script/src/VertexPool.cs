/*
 * Recycles Vertex objects from two static pools, main and sub, handing them out in order until
 * Reset rewinds the cursor. After a Reset, later calls overwrite earlier vertices through Set.
 */
using UnityEngine;

public class VertexPool 
{
    private Vertex[] m_pool;

    /// <summary>
    /// index is the next slot to hand out; initializedIndex counts the slots that already hold a
    /// Vertex.
    /// </summary>
    private long index;
    private long initializedIndex;
    private long maxSize = 160000;


    static VertexPool s_mainPool = new VertexPool();
    static VertexPool s_subPool = new VertexPool();

    public static VertexPool GetPool(bool main = true)
    {
        if (main == true)
            return s_mainPool;
        else
            return s_subPool;
    }

    public Vertex GenerateVertex(ref Vector3 v, int colorCode)
    {
        //change pool size
        if (m_pool == null)
            m_pool = new Vertex[maxSize];
        else if(index >= maxSize)
        {
            // A full pool doubles its size and starts a new array; vertices already handed out
            // stay with their holders but are no longer reused.
            maxSize *= 2;
            m_pool = new Vertex[maxSize];
            initializedIndex = 0;
            index = 0;
            Debug.Log("Increase VertexPool Size: " + maxSize);
        }

        //initialize Vertex
        if (index >= initializedIndex)
        {
            m_pool[initializedIndex++] = new Vertex();
        }

        return m_pool[index++].Set(ref v, colorCode);
    }

    public void Reset()
    {
        index = 0;
    }
}
