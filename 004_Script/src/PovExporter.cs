/*
 * Turns the active model of an LDraw file into POV-Ray scene text and, for an image, runs the
 * POV-Ray binary on it as a child process. doPovExport and doImageExport are coroutines: each
 * calls Begin, steps WriteScene forward, and ends through End, which records status and error on
 * both the exporter and povStat. WriteScene collects declarations and placed objects in separate
 * builders while it walks the parts, yielding every 50 parts. Only at the end does it write
 * header, declarations and objects, because the header's lights and floor use the bounds gathered
 * from all parts. _declaredMeshes, _declaredMaterials and the bounds are shared by these steps and
 * reset at the start of each WriteScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Script.Render;
using UnityEngine;
using Debug = UnityEngine.Debug;
using static PovHelper;

/// <summary>
/// Writes a model as a POV-Ray scene from a PovConfig, and for an image starts POV-Ray on it.
/// Each part model is declared once as a mesh, smoothed where its faces meet at less than 25
/// degrees, and placed by its matrix in the viewport's coordinates, so the camera is the viewport's.
/// </summary>
public class PovExporter
{
    /// <summary>
    /// Exporting lasts from Begin until the scene is written, Rendering while POV-Ray runs, and
    /// Finished or Canceled comes from End.
    /// </summary>
    public enum PovStatus
    {
        Ready,
        Exporting,
        Rendering,
        Finished,
        Canceled
    }

    /// <summary>
    /// End logs every value other than NoError as an error.
    /// </summary>
    public enum PovError
    {
        NoError,
        TargetDirNotExist,
        TargetDirPermission,
        PovrayNotFound,
        ExportFailed,
        RenderFailed
    }

    public enum LogType
    {
        Test,
        Info,
        Error
    }

    /// <summary>
    /// Handed to PovSmoothTriangle.initSmoothTriangle together with its reciprocal, 1000.
    /// </summary>
    private const float k_Epsilon = 0.001f;
    /// <summary>
    /// With this value, a 120-part model yields a frame after part 50 and after part 100.
    /// </summary>
    private const int k_PartsPerFrame = 50;

    public readonly PovConfig conf;
    public readonly PovStat povStat;

    private readonly IPovRayApplicationPaths _povRayApplicationPaths;
    /// <summary>
    /// Filled only by doImageExport, with the .pov and .log paths of each run; Begin does not clear
    /// it.
    /// </summary>
    private readonly List<string> _tempFiles = new List<string>();
    /// <summary>
    /// Maps each model to its declared mesh name, or to null when it has no faces, so each model is
    /// examined once per scene.
    /// </summary>
    private readonly Dictionary<LDrawModel, string> _declaredMeshes = new Dictionary<LDrawModel, string>();
    private readonly HashSet<string> _declaredMaterials = new HashSet<string>();
    /// <summary>
    /// Meaningful only while _hasBounds is true; a default Bounds would otherwise pull the origin
    /// into the union.
    /// </summary>
    private Bounds _bounds;
    private bool _hasBounds;

    public PovStatus Status { get; private set; }
    public PovError Error { get; private set; }
    /// <summary>
    /// Set only by doImageExport; it stays null for a plain scene export.
    /// </summary>
    public string ErrorLogFileName { get; private set; }

    public PovExporter(PovConfig conf, IPovRayApplicationPaths povRayApplicationPaths)
    {
        this.conf = conf;
        _povRayApplicationPaths = povRayApplicationPaths;
        povStat = new PovStat(conf);
    }

    /// <summary>
    /// Test and Info both go to Debug.Log; only Error uses Debug.LogError.
    /// </summary>
    public static void log(LogType type, string message)
    {
        if (type == LogType.Error)
            Debug.LogError("[PovExporter] " + message);
        else
            Debug.Log("[PovExporter] " + message);
    }

    /// <summary>
    /// Checks that the file's folder exists and takes a file.
    /// </summary>
    public static PovError CheckDirectory(string filePath)
    {
        // GetFullPath lets a bare file name resolve to the working directory instead of an empty
        // directory string.
        string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
        if (!Directory.Exists(directory))
            return PovError.TargetDirNotExist;

        // Writing and deleting a uniquely named empty file tests real write access; any exception
        // while doing so maps to TargetDirPermission.
        string probe = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            File.WriteAllText(probe, "");
            File.Delete(probe);
        }
        catch (Exception)
        {
            return PovError.TargetDirPermission;
        }
        return PovError.NoError;
    }

    /// <summary>
    /// The files of an image render that are not its result: the scene and POV-Ray's messages.
    /// </summary>
    public List<string> GetTempFileList()
    {
        // Hands out the live list, so it includes every path added by later runs of this exporter.
        return _tempFiles;
    }

    /// <summary>
    /// Writes the scene to conf.povPath.
    /// </summary>
    public IEnumerator doPovExport(LDrawFile ldrawFile)
    {
        Begin();
        IEnumerator writing = WriteScene(ldrawFile, conf.povPath);
        while (writing.MoveNext())
            yield return writing.Current;

        // WriteScene calls End with ExportFailed when the file cannot be written, so Finished is
        // set only if the status is still Exporting.
        if (Status == PovStatus.Exporting)
            End(PovStatus.Finished, PovError.NoError);
    }

    /// <summary>
    /// Writes the scene beside POV-Ray's temporary data and renders it to conf.filePath; the
    /// process is listed in BelleMex.povExportProcess while it runs.
    /// </summary>
    public IEnumerator doImageExport(LDrawFile ldrawFile)
    {
        Begin();
        // Checked before any file is written, so a missing binary leaves no temporary files.
        if (!File.Exists(_povRayApplicationPaths.BinaryPath))
        {
            End(PovStatus.Canceled, PovError.PovrayNotFound);
            yield break;
        }

        // A GUID base name keeps concurrent renders from sharing scene or log files in the temp
        // folder.
        string baseName = Path.Combine(_povRayApplicationPaths.TempRenderDataPath, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_povRayApplicationPaths.TempRenderDataPath);
        // Overwrites conf.povPath, so afterwards the config points at the temporary scene.
        conf.povPath = baseName + ".pov";
        ErrorLogFileName = baseName + ".log";
        // Both paths are recorded before writing, so they are listed even when writing or
        // rendering fails.
        _tempFiles.Add(conf.povPath);
        _tempFiles.Add(ErrorLogFileName);

        IEnumerator writing = WriteScene(ldrawFile, conf.povPath);
        while (writing.MoveNext())
            yield return writing.Current;
        // WriteScene has already ended the export with ExportFailed when the status moved away
        // from Exporting.
        if (Status != PovStatus.Exporting)
            yield break;

        Process process;
        try
        {
            // With UseShellExecute off, the binary starts directly and CreateNoWindow hides its
            // console; relative paths resolve in the temp folder.
            process = Process.Start(new ProcessStartInfo
            {
                FileName = _povRayApplicationPaths.BinaryPath,
                Arguments = GetRenderArguments(),
                WorkingDirectory = _povRayApplicationPaths.TempRenderDataPath,
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // Any failure to start, not only a missing file, is reported as PovrayNotFound after
            // the exception is logged.
            End(PovStatus.Canceled, PovError.PovrayNotFound);
            yield break;
        }

        Status = PovStatus.Rendering;
        // Keyed by this exporter, so code outside can reach the running process until it exits.
        BelleMex.Instance.povExportProcess[this] = process;
        // Polls once per frame without blocking the coroutine runner.
        while (!process.HasExited)
            yield return null;
        BelleMex.Instance.povExportProcess.Remove(this);

        // A killed render leaves the status to the one who killed it.
        if (Status != PovStatus.Rendering)
            yield break;
        // Success needs both a zero exit code and an output file; otherwise POV-Ray's messages are
        // in ErrorLogFileName through +GA.
        if (process.ExitCode == 0 && File.Exists(conf.filePath))
            End(PovStatus.Finished, PovError.NoError);
        else
            End(PovStatus.Canceled, PovError.RenderFailed);
    }

    private void Begin()
    {
        // Error is reset, but _tempFiles and ErrorLogFileName are kept from earlier runs.
        povStat.startedAt = DateTime.Now;
        Status = PovStatus.Exporting;
        Error = PovError.NoError;
    }

    private void End(PovStatus status, PovError error)
    {
        Status = status;
        Error = error;
        povStat.status = status;
        povStat.finishedAt = DateTime.Now;
        // Names filePath, or povPath when filePath is null.
        if (error != PovError.NoError)
            log(LogType.Error, error + " for " + (conf.filePath ?? conf.povPath));
    }

    /// <summary>
    /// Example: out.png at a quality other than Low or High, with no floor, gives +I"a.pov"
    /// +O"out.png" +W800 +H600 +FN +UA +Q9 +A0.3 -D -P +GA"a.log".
    /// </summary>
    private string GetRenderArguments()
    {
        string format;
        // Lower-casing lets .JPG match; any extension other than jpg, jpeg or bmp renders PNG
        // (+FN).
        switch (Path.GetExtension(conf.filePath).ToLowerInvariant())
        {
            case ".jpg":
            case ".jpeg":
                format = "+FJ";
                break;
            case ".bmp":
                format = "+FB";
                break;
            default:
                format = "+FN";
                break;
        }

        string quality;
        switch (conf.RenderQuality)
        {
            case PovrayPref.RenderQualityT.Low:
                quality = "+Q4 -A";
                break;
            case PovrayPref.RenderQualityT.High:
                quality = "+Q11 +A0.1 +AM2 +R3";
                break;
            default:
                quality = "+Q9 +A0.3";
                break;
        }

        // Without a floor, a PNG keeps its background transparent.
        string alpha = !conf.m_floor && format == "+FN" ? " +UA" : "";
        // -D turns off the preview display, -P skips the pause at the end, and +GA sends all of
        // POV-Ray's messages to the log file.
        return string.Format("+I\"{0}\" +O\"{1}\" +W{2} +H{3} {4}{5} {6} -D -P +GA\"{7}\"",
            conf.povPath, conf.filePath, (int)conf.ImageWidth, (int)conf.ImageHeight, format, alpha, quality, ErrorLogFileName);
    }

    #region Scene

    private IEnumerator WriteScene(LDrawFile ldrawFile, string path)
    {
        var objects = new StringBuilder();
        var declarations = new StringBuilder();
        // Cleared per scene, so an exporter used a second time declares every mesh and material
        // again.
        _declaredMeshes.Clear();
        _declaredMaterials.Clear();
        _hasBounds = false;
        povStat.numParts = 0;

        foreach (var (part, matrix, color) in ldrawFile.ActiveModel.EnumerateRenderedParts(Matrix4x4.identity, LDrawTable.MAIN_COLOR))
        {
            WritePart(declarations, objects, part.Model, matrix, color);
            // numParts grows as parts are written, so it shows progress while the export runs.
            if (++povStat.numParts % k_PartsPerFrame == 0)
                yield return null;
        }

        var scene = new StringBuilder();
        // The header is built after the loop because its lights and floor read the accumulated
        // bounds.
        WriteHeader(scene);
        scene.Append(declarations);
        scene.Append(objects);
        // On failure the exception is logged and End marks ExportFailed; the coroutine then just
        // finishes.
        try
        {
            File.WriteAllText(path, scene.ToString());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            End(PovStatus.Canceled, PovError.ExportFailed);
        }
    }

    /// <summary>
    /// Mesh names count the entries already recorded, faceless models included: if the second model
    /// has no faces, the third becomes Part_2.
    /// </summary>
    private void WritePart(StringBuilder declarations, StringBuilder objects, LDrawModel model, Matrix4x4 matrix, int color)
    {
        if (!_declaredMeshes.TryGetValue(model, out string meshName))
        {
            var meshes = new StringBuilder();
            WriteMesh(meshes, model.MeshForFace, null);
            WriteMesh(meshes, model.MeshForColoredFace, c => DeclareMaterial(declarations, c));
            // A part with no faces is left out; POV-Ray refuses an empty union.
            meshName = meshes.Length > 0 ? "Part_" + _declaredMeshes.Count : null;
            // Recording null as well keeps a faceless model from being examined again.
            _declaredMeshes.Add(model, meshName);
            if (meshName != null)
                declarations.Append("// " + model.FileName + "\n#declare " + meshName + " = union {\n").Append(meshes).AppendLine("}");
        }
        if (meshName == null)
            return;

        // Only the centre goes through the matrix; the box keeps the model's own size and axes.
        Bounds bounds = model.Bounds;
        Vector3 center = matrix.MultiplyPoint3x4(bounds.center);
        if (_hasBounds)
            _bounds.Encapsulate(new Bounds(center, bounds.size));
        else
            _bounds = new Bounds(center, bounds.size);
        _hasBounds = true;

        // Plain-coloured faces were written without a material, so the part's colour arrives
        // through the object's material here.
        objects.AppendLine("object { " + meshName + " material { " + DeclareMaterial(declarations, ColorLibrary.Instance.GetColorForLDrawCode(color)) + " }");
        // POV-Ray's matrix takes the three basis columns of the Unity matrix and then its
        // translation column, in that order.
        objects.AppendLine("  matrix <" + floatToString(matrix.m00, 6) + "," + floatToString(matrix.m10, 6) + "," + floatToString(matrix.m20, 6) + ","
            + floatToString(matrix.m01, 6) + "," + floatToString(matrix.m11, 6) + "," + floatToString(matrix.m21, 6) + ","
            + floatToString(matrix.m02, 6) + "," + floatToString(matrix.m12, 6) + "," + floatToString(matrix.m22, 6) + ","
            + floatToString(matrix.m03, 6) + "," + floatToString(matrix.m13, 6) + "," + floatToString(matrix.m23, 6) + "> }");
    }

    /// <summary>
    /// One mesh per colour: faces of the part's colour get no material of their own, faces with a
    /// fixed colour get theirs through materialFor.
    /// </summary>
    private void WriteMesh(StringBuilder sb, Mesh mesh, Func<Color, string> materialFor)
    {
        // A null mesh writes nothing, and the calling part may then count as faceless.
        if (mesh == null)
            return;
        Vector3[] vertices = mesh.vertices;
        int[] indices = mesh.triangles;
        Color[] colors = mesh.colors;

        var groups = new Dictionary<string, List<int>>();
        // Steps one triangle at a time; a trailing incomplete triple is ignored.
        for (int i = 0; i + 2 < indices.Length; i += 3)
        {
            // The key is empty for the plain mesh or when colours are not one per vertex;
            // otherwise it is the material of the first corner's colour, declared by materialFor
            // on the way.
            string material = materialFor != null && colors.Length == vertices.Length ? materialFor(colors[indices[i]]) : "";
            if (!groups.TryGetValue(material, out List<int> list))
                groups.Add(material, list = new List<int>());
            list.Add(i);
        }

        foreach (var group in groups)
        {
            var triangles = new StringBuilder();
            if (conf.m_smoothCurves)
                WriteSmoothTriangles(triangles, vertices, indices, group.Value);
            else
            {
                foreach (int i in group.Value)
                    triangles.AppendLine("    triangle { " + vectorToString(vertices[indices[i]]) + "," + vectorToString(vertices[indices[i + 1]]) + "," + vectorToString(vertices[indices[i + 2]]) + " }");
            }
            // A group can be empty when smoothing dropped all of its triangles.
            if (triangles.Length == 0)
                continue;
            sb.AppendLine("  mesh {").Append(triangles);
            // An empty key writes the mesh with no material, so it takes the object's.
            if (group.Key.Length > 0)
                sb.AppendLine("    material { " + group.Key + " }");
            sb.AppendLine("  }");
        }
    }

    /// <summary>
    /// A corner's normal averages the face normals of the triangles at that point that lie within
    /// 25 degrees of its own face; sharper edges stay hard.
    /// </summary>
    private static void WriteSmoothTriangles(StringBuilder sb, Vector3[] vertices, int[] indices, List<int> triangleStarts)
    {
        // vertexIndices and indexToVert number each distinct point in first-seen order;
        // trianglePoints, filled through initSmoothTriangle, lists the triangles at each point.
        var vertexIndices = new Dictionary<Vector3, int>();
        var indexToVert = new Dictionary<int, Vector3>();
        var trianglePoints = new Dictionary<Vector3, List<PovSmoothTriangle>>();
        var triangles = new List<PovSmoothTriangle>();
        var corners = new List<Vector3[]>();

        foreach (int i in triangleStarts)
        {
            Vector3[] points = { vertices[indices[i]], vertices[indices[i + 1]], vertices[indices[i + 2]] };
            foreach (Vector3 point in points)
            {
                if (!vertexIndices.ContainsKey(point))
                {
                    indexToVert.Add(vertexIndices.Count, point);
                    vertexIndices.Add(point, vertexIndices.Count);
                }
            }
            var triangle = new PovSmoothTriangle();
            try
            {
                // A triangle that is refused or throws is left out of the output, but its points
                // stay numbered.
                if (!PovSmoothTriangle.initSmoothTriangle(ref triangle, ref vertexIndices, ref trianglePoints, ref indexToVert, points[0], points[1], points[2], k_Epsilon, 1f / k_Epsilon))
                    continue;
            }
            catch (ArgumentException)
            {
                // Two equal corners.
                continue;
            }
            triangles.Add(triangle);
            corners.Add(points);
        }

        for (int t = 0; t < triangles.Count; t++)
        {
            PovSmoothTriangle triangle = triangles[t];
            // edgeNormals[0] serves as the face normal for both this triangle and its neighbours.
            Vector3 faceNormal = triangle.edgeNormals[0];
            foreach (Vector3 point in corners[t])
            {
                Vector3 sum = Vector3.zero;
                foreach (PovSmoothTriangle other in trianglePoints[point])
                {
                    Vector3 otherNormal = other.edgeNormals[0];
                    // With the 25-degree limit, a neighbour turned 20 degrees (dot about 0.94) is
                    // averaged in, while one turned 30 degrees (about 0.87) is not.
                    if (Vector3.Dot(faceNormal, otherNormal) >= PovShape.SMOOTH_THRESHOLD)
                        sum += otherNormal;
                }
                // If no normal passed, the sum is zero and normalized stays zero.
                triangle.setNormal(point, sum.normalized);
            }

            Vector3[] p = corners[t];
            sb.AppendLine("    smooth_triangle { " + vectorToString(p[0]) + "," + vectorToString(triangle.normals[p[0]]) + ","
                + vectorToString(p[1]) + "," + vectorToString(triangle.normals[p[1]]) + ","
                + vectorToString(p[2]) + "," + vectorToString(triangle.normals[p[2]]) + " }");
        }
    }

    /// <summary>
    /// Declares the material for a colour once and gives its name; transparent, chrome and rubber
    /// colours get their own finish.
    /// </summary>
    private string DeclareMaterial(StringBuilder declarations, Color color)
    {
        // A colour without an LDraw code (code below 0) is named by its hex RGBA, for example pure
        // opaque red becomes Color_FF0000FF.
        int code = ColorLibrary.Instance.GetLDrawCodeForColor(color);
        Color32 c32 = color;
        string name = code >= 0 ? "Color_" + code : string.Format("Color_{0:X2}{1:X2}{2:X2}{3:X2}", c32.r, c32.g, c32.b, c32.a);
        // HashSet.Add returns false for a name already declared in this scene, and the name is
        // reused.
        if (!_declaredMaterials.Add(name))
            return name;

        // Only colours with a known code have a category; all others fall through to the plain
        // finish.
        string category = code >= 0 ? ColorLibrary.Instance.GetStudioColorForLDrawCode(code).CategoryName ?? "" : "";
        string rgb = floatToString(color.r, 4) + "," + floatToString(color.g, 4) + "," + floatToString(color.b, 4);
        string finish;
        string pigment;
        string interior = "";
        // Transparency is tested first, so a transparent chrome colour still gets the transparent
        // finish; filter and transmit come from conf, not from alpha.
        if (color.a < 1f)
        {
            pigment = "rgbft <" + rgb + "," + floatToString(conf.m_transFilter, 4) + "," + floatToString(conf.m_transTransmit, 4) + ">";
            finish = "ambient " + floatToString(conf.m_ambient, 4) + " diffuse " + floatToString(conf.m_diffuse, 4) + " phong " + floatToString(conf.m_phong, 4)
                + " phong_size " + floatToString(conf.m_phongSize, 4) + " reflection " + floatToString(conf.m_refls ? conf.m_transRefl : 0f, 4);
            interior = " interior { ior " + floatToString(conf.m_transIoR, 4) + " }";
        }
        else if (category.Contains("Chrome") || category.Contains("Metal"))
        {
            pigment = "rgb <" + rgb + ">";
            finish = "ambient " + floatToString(conf.m_chromeAmbient, 4) + " diffuse " + floatToString(conf.m_chromeDiffuse, 4) + " reflection " + floatToString(conf.m_refls ? conf.m_chromeRefl : 0f, 4)
                + " brilliance " + floatToString(conf.m_chromeBril, 4) + " specular " + floatToString(conf.m_chromeSpec, 4) + " roughness " + floatToString(conf.m_chromeRough, 4) + " metallic";
        }
        else if (category.Contains("Rubber"))
        {
            pigment = "rgb <" + rgb + ">";
            finish = "ambient " + floatToString(conf.m_ambient, 4) + " diffuse " + floatToString(conf.m_diffuse, 4) + " phong " + floatToString(conf.m_rubberPhong, 4)
                + " phong_size " + floatToString(conf.m_rubberPhongSize, 4) + " reflection " + floatToString(conf.m_refls ? conf.m_rubberRefl : 0f, 4);
        }
        else
        {
            pigment = "rgb <" + rgb + ">";
            finish = "ambient " + floatToString(conf.m_ambient, 4) + " diffuse " + floatToString(conf.m_diffuse, 4) + " phong " + floatToString(conf.m_phong, 4)
                + " phong_size " + floatToString(conf.m_phongSize, 4) + " reflection " + floatToString(conf.m_refls ? conf.m_refl : 0f, 4);
        }
        // Only the transparent branch adds an interior with its index of refraction.
        declarations.AppendLine("#declare " + name + " = material { texture { pigment { " + pigment + " } finish { " + finish + " } }" + interior + " }");
        return name;
    }

    private void WriteHeader(StringBuilder sb)
    {
        sb.AppendLine("// POV-Ray " + conf.m_fileVersion + " scene of " + Path.GetFileName(conf.filePath ?? conf.povPath));
        sb.AppendLine("#version " + conf.m_fileVersion + ";");
        sb.AppendLine("global_settings { assumed_gamma 1.0 max_trace_level " + conf.m_maxTraceLevel + " }");
        sb.AppendLine("#declare image_width = " + (int)conf.ImageWidth + ";");
        sb.AppendLine("#declare image_height = " + (int)conf.ImageHeight + ";");

        Color background = conf.m_backgroundColor;
        // Without a floor, the background's transmit is 1, which +UA turns into a transparent PNG
        // background; with a floor it is opaque.
        sb.AppendLine("background { rgbt <" + floatToString(background.r, 4) + "," + floatToString(background.g, 4) + "," + floatToString(background.b, 4) + "," + (conf.m_floor ? "0" : "1") + "> }");

        Vector3 forward = (conf.cameraTargetPos - conf.cameraPosition).normalized;
        Vector3 up = conf.cameraUp.normalized;
        Vector3 right = Vector3.Cross(up, forward).normalized;
        string ratio = conf.getAspectRatioString();
        sb.AppendLine("camera {");
        if (conf.cameraControlInfo != null && conf.cameraControlInfo.isOrthographicMode)
        {
            // Unity's orthographic scale is half the view height, hence the doubling.
            float height = conf.cameraControlInfo.orthographicScale * 2f;
            sb.AppendLine("  orthographic");
            sb.AppendLine("  location " + vectorToString(conf.cameraPosition));
            sb.AppendLine("  direction " + vectorToString(forward));
            sb.AppendLine("  up " + vectorToString(up * height));
            sb.AppendLine("  right " + vectorToString(right * height) + "*" + ratio);
        }
        else
        {
            sb.AppendLine("  location " + vectorToString(conf.cameraPosition));
            sb.AppendLine("  sky " + vectorToString(up));
            sb.AppendLine("  right x*" + ratio);
            sb.AppendLine("  look_at " + vectorToString(conf.cameraTargetPos));
            // getHFov converts the viewport's field of view, since POV-Ray's angle is horizontal.
            sb.AppendLine("  angle " + floatToString(conf.getHFov(conf.cameraFov), 4));
        }
        sb.AppendLine("}");

        // With no placed part, the lights centre on the camera target with radius 100; otherwise
        // the radius is at least 10.
        Vector3 center = _hasBounds ? _bounds.center : conf.cameraTargetPos;
        float radius = _hasBounds ? Mathf.Max(_bounds.extents.magnitude, 10f) : 100f;
        WriteLights(sb, center, radius, right, up, -forward);

        if (conf.m_floor)
        {
            // The floor lies under the model, across the camera's up.
            float distance = Vector3.Dot(center, up) - (_hasBounds ? Mathf.Abs(Vector3.Dot(_bounds.extents, up)) : 0f);
            Color floor = conf.m_floorColor;
            sb.AppendLine("plane { " + vectorToString(up) + ", " + floatToString(distance, 4) + " pigment { rgb <" + floatToString(floor.r, 4) + ","
                + floatToString(floor.g, 4) + "," + floatToString(floor.b, 4) + "> } finish { ambient " + floatToString(conf.m_ambient, 4) + " diffuse 0.8 } }");
        }
    }

    /// <summary>
    /// The main light stands above the model on the chosen side of the camera's view; the
    /// "WithSub" positions add a dimmer fill light opposite it.
    /// </summary>
    private void WriteLights(StringBuilder sb, Vector3 center, float radius, Vector3 right, Vector3 up, Vector3 towardCamera)
    {
        // A type not listed leaves side and front at 0, so the light stands straight above the
        // centre.
        float side = 0f, front = 0f;
        bool withSub = false;
        switch (conf.LightPositionType)
        {
            case PovrayPref.LightPositionT.LeftFrontWithSub: side = -1; front = 1; withSub = true; break;
            case PovrayPref.LightPositionT.LeftFront: side = -1; front = 1; break;
            case PovrayPref.LightPositionT.Left: side = -1; break;
            case PovrayPref.LightPositionT.LeftBack: side = -1; front = -1; break;
            case PovrayPref.LightPositionT.RightFrontWithSub: side = 1; front = 1; withSub = true; break;
            case PovrayPref.LightPositionT.RightFront: side = 1; front = 1; break;
            case PovrayPref.LightPositionT.Right: side = 1; break;
            case PovrayPref.LightPositionT.RightBack: side = 1; front = -1; break;
            case PovrayPref.LightPositionT.Front: front = 1; break;
            case PovrayPref.LightPositionT.Back: front = -1; break;
        }

        // Example: LeftFront sums −right, 1.5·up and the camera direction; normalising and scaling
        // places the light 4 radii from the centre.
        WriteLight(sb, center + (right * side + up * 1.5f + towardCamera * front).normalized * radius * 4f, 1f, radius);
        // The fill light mirrors the side, sits lower (0.5·up) and shines at 0.4.
        if (withSub)
            WriteLight(sb, center + (right * -side + up * 0.5f + towardCamera * front).normalized * radius * 4f, 0.4f, radius);
    }

    private void WriteLight(StringBuilder sb, Vector3 position, float intensity, float radius)
    {
        string light = "light_source { " + vectorToString(position) + " color rgb <" + floatToString(intensity, 2) + "," + floatToString(intensity, 2) + "," + floatToString(intensity, 2) + ">";
        if (!conf.m_shads)
            light += " shadowless";
        else if (conf.m_shadowSoftness > 0)
        {
            // Example: radius 100 with softness 2 gives a 20-unit square area light sampled 3 by
            // 3.
            string size = floatToString(radius * 0.1f * conf.m_shadowSoftness, 2);
            light += " area_light <" + size + ",0,0>, <0,0," + size + ">, 3, 3 adaptive 1 jitter";
        }
        sb.AppendLine(light + " }");
    }

    #endregion
}

/// <summary>
/// Zenject creates a PovExporter from a PovConfig and supplies IPovRayApplicationPaths from its
/// container.
/// </summary>
public class PovExporter_Factory : Zenject.PlaceholderFactory<PovConfig, PovExporter>
{
}
