/*
 * Wraps one int index in a mutable reference type.
 */
using UnityEngine;

public class VertexIndex
{
    public int index = -1;
    public VertexIndex(int index)
    {
        this.index = index;
    }
}
