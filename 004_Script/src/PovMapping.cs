/*
 * Plain data holders: a mapping groups names with their attribute dictionaries, POV code strings
 * and file names, and an element adds a transform matrix to a mapping.
 */
using System.Collections.Generic;
using UnityEngine;

public class PovName
{
    public string name;
    public Dictionary<string, string> attributes;

    public PovName()
    {
        attributes = new Dictionary<string, string>();
    }
}

public class PovMapping
{
    public string ior;
    public List<PovName> names;
    public List<string> povCodes;
    public List<string> povFilenames;

    /// <summary>
    /// The lists start empty rather than null, so callers can append at once.
    /// </summary>
    public PovMapping()
    {
        names = new List<PovName>();
        povCodes = new List<string>();
        povFilenames = new List<string>();
    }
}

public class PovElement : PovMapping
{
    public Matrix4x4 matrix;
}
