using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Script.Preference;
using Script.Services;
using SFB;
using UnityEngine;
using Zenject;

/// <summary>
/// The dialog for importing a 3D model as a brick sculpture; it is created through
/// Import3DModelDialog_Factory. It asks for an OBJ file, fills the model's volume with cells of
/// one stud by one brick, the longest side ResultSize studs long, and hands the cells within
/// SkinThickness of the outside to KeyboardShortCutManager, which places a brick on each.
/// </summary>
public class Import3DModelDialog : MonoBehaviour
{
    private ISculptureImportPreferences _preferences;

    [Inject]
    public void Init(ISculptureImportPreferences preferences)
    {
        _preferences = preferences;
    }

    void Start()
    {
        FileBrowserHelper.FileBrowserClosed += OnFileBrowserClosed;
        FileBrowserHelper.Current.OpenFile(Import, new ExtensionFilter("3D Model Files", "obj"));
    }

    void OnFileBrowserClosed()
    {
        FileBrowserHelper.FileBrowserClosed -= OnFileBrowserClosed;
        Destroy(gameObject);
    }

    void Import(string path)
    {
        WorldInfo[,,] world = Voxelize(ReadObj(path), _preferences.ResultSize.Value, _preferences.SkinThickness.Value);
        if (world == null)
        {
            OkayWindow.Instantiate("Failed to read the 3D model file.\n" + Path.GetFileName(path), "Import 3D Model");
            return;
        }

        // Parts go into a fresh step unless the last step is still empty.
        if (LoadedFileService.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
        {
            BelleMexWrapper.Instance.addEmptyStep();
        }
        KeyboardShortCutManager.current.HandleImportObjToGameWorld_StudUp(world);
    }

    /// <summary>
    /// The triangles of the file's faces (polygons as fans), in LDraw's axes: the file's y up and
    /// z to the viewer. Empty when the file holds none or cannot be read.
    /// </summary>
    static List<Vector3[]> ReadObj(string path)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<Vector3[]>();
        try
        {
            foreach (string line in File.ReadLines(path))
            {
                string[] tokens = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 4 && tokens[0] == "v")
                {
                    vertices.Add(new Vector3(float.Parse(tokens[1], CultureInfo.InvariantCulture), float.Parse(tokens[2], CultureInfo.InvariantCulture),
                        -float.Parse(tokens[3], CultureInfo.InvariantCulture)));
                }
                else if (tokens.Length >= 4 && tokens[0] == "f")
                {
                    // "f 1/1/1 2/2/2 ..." counts from 1; a negative index counts back from the last vertex.
                    Vector3[] polygon = tokens.Skip(1).Select(token => int.Parse(token.Split('/')[0], CultureInfo.InvariantCulture))
                        .Select(index => vertices[index < 0 ? vertices.Count + index : index - 1]).ToArray();
                    for (int i = 2; i < polygon.Length; i++)
                        triangles.Add(new[] { polygon[0], polygon[i - 1], polygon[i] });
                }
            }
        }
        catch (System.Exception e) when (e is IOException || e is System.FormatException || e is System.OverflowException || e is System.ArgumentOutOfRangeException)
        {
            Debug.LogError("Failed to read the 3D model file " + path + ": " + e.Message);
            triangles.Clear();
        }
        return triangles;
    }

    /// <summary>
    /// A cell is inside when its centre lies between an odd and the next even crossing of its
    /// column's vertical line with the triangles. Null when nothing is inside.
    /// </summary>
    static WorldInfo[,,] Voxelize(List<Vector3[]> triangles, int resultSize, int skinThickness)
    {
        if (triangles.Count == 0 || resultSize < 1)
            return null;
        Vector3 min = triangles.SelectMany(t => t).Aggregate(Vector3.Min);
        Vector3 size = triangles.SelectMany(t => t).Aggregate(Vector3.Max) - min;
        float stud = Mathf.Max(size.x, size.y, size.z) / resultSize;
        if (stud <= 0)
            return null;
        float brick = stud * 24f / 20f;
        int nx = Mathf.Max(1, Mathf.CeilToInt(size.x / stud - 0.001f));
        int ny = Mathf.Max(1, Mathf.CeilToInt(size.y / brick - 0.001f));
        int nz = Mathf.Max(1, Mathf.CeilToInt(size.z / stud - 0.001f));

        var inside = new bool[nx, ny, nz];
        bool isAny = false;
        for (int x = 0; x < nx; x++)
        {
            for (int z = 0; z < nz; z++)
            {
                float cx = min.x + (x + 0.5f) * stud, cz = min.z + (z + 0.5f) * stud;
                var crossings = new List<float>();
                foreach (Vector3[] t in triangles)
                {
                    // The barycentric weights of the column in the triangle seen from above.
                    float area = (t[1].x - t[0].x) * (t[2].z - t[0].z) - (t[2].x - t[0].x) * (t[1].z - t[0].z);
                    if (Mathf.Abs(area) < 1e-9f)
                        continue;
                    float u = ((t[1].x - cx) * (t[2].z - cz) - (t[2].x - cx) * (t[1].z - cz)) / area;
                    float v = ((t[2].x - cx) * (t[0].z - cz) - (t[0].x - cx) * (t[2].z - cz)) / area;
                    float w = 1f - u - v;
                    if (u < 0 || v < 0 || w < 0)
                        continue;
                    float y = u * t[0].y + v * t[1].y + w * t[2].y;
                    // A column through an edge meets both triangles at the same height: once.
                    if (!crossings.Any(c => Mathf.Abs(c - y) < stud * 1e-4f))
                        crossings.Add(y);
                }
                crossings.Sort();
                for (int i = 0; i + 1 < crossings.Count; i += 2)
                {
                    for (int y = 0; y < ny; y++)
                    {
                        float cy = min.y + (y + 0.5f) * brick;
                        if (cy > crossings[i] && cy < crossings[i + 1])
                            inside[x, y, z] = isAny = true;
                    }
                }
            }
        }
        if (!isAny)
            return null;

        var world = new WorldInfo[nx, ny, nz];
        var directions = new[] { Vector3Int.right, Vector3Int.left, Vector3Int.up, Vector3Int.down, Vector3Int.forward, Vector3Int.back };
        for (int x = 0; x < nx; x++)
        {
            for (int y = 0; y < ny; y++)
            {
                for (int z = 0; z < nz; z++)
                {
                    if (!inside[x, y, z])
                        continue;
                    bool isSurface = directions.Any(d => Enumerable.Range(1, Mathf.Max(1, skinThickness)).Any(step =>
                    {
                        Vector3Int c = new Vector3Int(x, y, z) + d * step;
                        return c.x < 0 || c.y < 0 || c.z < 0 || c.x >= nx || c.y >= ny || c.z >= nz || !inside[c.x, c.y, c.z];
                    }));
                    if (isSurface)
                        world[x, y, z] = new WorldInfo(WorldStateT.Surface);
                }
            }
        }
        return world;
    }
}
