/*
 * Holds types read from .lxfml XML and used for mesh edges. Part turns one XML Part element into a
 * refID, a design ID, material numbers, a decoration and a Bone built from its first child node.
 * Edge keeps two vertex indices that can be set, replaced or offset. EdgeForOutline keeps two
 * Vertex values in a fixed order and matches them with a tolerance.
 */
using System;
using System.Xml;
using UnityEngine;

public class Part
{
    public int refID;
    public string designID;

    public int[] materials;
    public string decoration;

    public Bone bone;

    /// <summary>
    /// designID keeps only the text before the first ';', materials is the comma-separated list as
    /// integers, and a decoration has all spaces removed. For example, designID "1234;1" becomes
    /// "1234" and materials "5,0" becomes [5, 0]. A missing required attribute or non-numeric
    /// material throws.
    /// </summary>
    public Part(XmlNode node)
    {
        refID = int.Parse(node.Attributes.GetNamedItem("refID").InnerText);
        designID = node.Attributes.GetNamedItem("designID").InnerText;
        if (designID.Contains(";"))
        {
            designID = designID.Split(';')[0];
        }

        string[] materialsValues = node.Attributes.GetNamedItem("materials").InnerText.Split(',');

        materials = new int[materialsValues.Length];
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i] = int.Parse(materialsValues[i]);
        }
        if (node.Attributes.GetNamedItem("decoration") != null)
        {
            string s = node.Attributes.GetNamedItem("decoration").InnerText;
            decoration = s;
            while (decoration.Contains(" "))
            {
                decoration = decoration.Replace (" ", "");
            }
        }

        bone = new Bone(node.ChildNodes[0]);
    }
}


public class Edge : IMesh
{
    public int[] vertexIndexes;

    public Edge()
    {
        vertexIndexes = new int[2];
    }

    public Edge(int vIndex0, int vIndex1) : this()
    {
        vertexIndexes[0] = vIndex0;
        vertexIndexes[1] = vIndex1;
    }

    public Edge Set(int vIndex0, int vIndex1)
    {
        vertexIndexes[0] = vIndex0;
        vertexIndexes[1] = vIndex1;
        return this;
    }

    public void ChangeVertexIndex(int index, int newValue)
    {
        vertexIndexes[index] = newValue;
    }

    /// <summary>
    /// Shifts both indices by value, so (2, 5) with 10 becomes (12, 15).
    /// </summary>
    public void AddVertexIndex(int value)
    {
        vertexIndexes[0] += value;
        vertexIndexes[1] += value;
    }

    public void Invert()
    {

    }

}

public class EdgeForOutline
{
    public Vertex vertex0;
    public Vertex vertex1;

    /// <summary>
    /// v0 is stored first when its compare against v1 with tolerance 0.001 is negative; otherwise
    /// the pair is swapped. isEqual and compare then match endpoints with the looser 0.1 tolerance.
    /// </summary>
    public EdgeForOutline(Vertex v0, Vertex v1)
    {
        if (v0.compare(ref v1, 0.001f) < 0)
        {
            vertex0 = v0;
            vertex1 = v1;
        }
        else
        {
            vertex0 = v1;
            vertex1 = v0;
        }
    }

    public bool isEqual(EdgeForOutline other)
    {
        if (vertex0.isEqual(ref other.vertex0, 0.1f) && vertex1.isEqual(ref other.vertex1, 0.1f))
        {
            return true;
        }
        return false;
    }

    public int compare(EdgeForOutline other)
    {
        int result = vertex0.compare(ref other.vertex0, 0.1f);
        if (result != 0)
        {
            return result;
        }
        else
        {
            return vertex1.compare(ref other.vertex1, 0.1f);
        }
    }
}
