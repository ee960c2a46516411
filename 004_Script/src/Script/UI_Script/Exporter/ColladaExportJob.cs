/*
 * Exports the active model in two passes. First it walks every rendered part, keeping one mesh
 * model per geometry key and a list of placements, each a key, a world matrix and a colour code.
 * Then it streams the XML: the asset, an optional camera, one geometry per key, effects and
 * materials for every colour used, and a scene node per placement that binds the geometry's
 * material symbols to those materials. Geometries must be written before materials and placements,
 * because writing them records each geometry's fixed face colours in dictionaries those later
 * steps read. Long loops report progress and yield every 50 items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Cysharp.Threading.Tasks;
using Script.Services.ColladaExport;
using Script.Supports;
using UnityEngine;

namespace Script.UI_Script.Exporter
{
    /// <summary>
    /// Writes a model as a COLLADA 1.4.1 file. Each part model is written once to the geometry
    /// library, from its own meshes, and placed by its matrix in the scene; faces of the part's
    /// colour take the colour of each placement, faces with a fixed colour keep theirs. Without
    /// logos on studs the parts' simpler level of detail is used where one is loaded.
    /// </summary>
    public class ColladaExportJob : IColladaExportJob
    {
        /// <summary>
        /// The material symbol that all faces in the part's own colour use inside a geometry; each
        /// placement binds it to the material of its own colour, so one geometry serves every
        /// colour it is placed in.
        /// </summary>
        private const string k_MainColorSymbol = "sym_main";
        /// <summary>
        /// After every 50 geometries or placements written, progress is reported and the method
        /// yields to the player loop, so a large model does not hold the main thread for the whole
        /// export.
        /// </summary>
        private const int k_PartsPerFrame = 50;

        private readonly CameraInformation _cameraInformation;
        private readonly ColladaExportJobConfiguration _config;
        private readonly IProgress<BasicProgressData> _progressUpdate;
        private readonly IColorLibrary _colorLibrary;

        /// <summary>
        /// Geometry key to the model whose meshes are written for it; filled before any XML is
        /// written, with one entry per distinct key.
        /// </summary>
        private readonly Dictionary<string, LDrawModel> _geometries = new Dictionary<string, LDrawModel>();
        /// <summary>
        /// Material id to colour, so each colour gets a single effect and a single material however
        /// many faces or placements use it.
        /// </summary>
        private readonly Dictionary<string, Color> _materials = new Dictionary<string, Color>();
        /// <summary>
        /// Geometry key to the fixed vertex colours its coloured faces use; filled by WriteGeometry
        /// and read by WritePlacement, so a key must be written as a geometry before it is placed.
        /// </summary>
        private readonly Dictionary<string, HashSet<Color>> _geometryColors = new Dictionary<string, HashSet<Color>>();

        protected LDrawFile LdrawFile { get; set; }
        /// <summary>
        /// Not set anywhere in this class, so it stays false unless a subclass sets it.
        /// </summary>
        protected bool IsForEyeSight { get; set; }
        protected KOGRendererConfig RenderConfig { get; set; }

        /// <summary>
        /// Read through LdrawFile on every access, so replacing LdrawFile changes which model is
        /// exported.
        /// </summary>
        public LDrawModel Model => LdrawFile.ActiveModel;
        public bool IsRunning { get; private set; }
        public int Progress { get; private set; }
        public int ProgressTotal { get; private set; }

        public ColladaExportJob(string colladaMeshDirectory, CameraInformation cameraInformation,
            ColladaExportJobConfiguration config, IProgress<BasicProgressData> progressUpdate, IColorLibrary colorLibrary)
        {
            _cameraInformation = cameraInformation;
            _config = config;
            _progressUpdate = progressUpdate;
            _colorLibrary = colorLibrary;
            LdrawFile = config.LDrawFile;
        }

        /// <summary>
        /// When this returns false, GetMeshModel may swap in the part's simpler model.
        /// </summary>
        protected virtual bool IsShowLogoOnStud()
        {
            return _config.ShowLogoOnStud;
        }

        public async UniTask ExportAsync()
        {
            IsRunning = true;
            try
            {
                // Collected in full before writing starts, so the whole geometry library can be
                // written before the scene that refers to it.
                var placements = new List<(string key, Matrix4x4 matrix, int color)>();
                foreach (var (part, matrix, color) in Model.EnumerateRenderedParts(Matrix4x4.identity, LDrawTable.MAIN_COLOR))
                {
                    // Parts giving the same key share one geometry: a part used 100 times is
                    // written once and placed 100 times.
                    string key = ColladaExportJobUtility.FormatName(ColladaExportJobUtility.PartNameForDictionary(part));
                    // Only the first part seen with a key chooses the mesh model; later parts with
                    // that key reuse it.
                    if (!_geometries.ContainsKey(key))
                        _geometries.Add(key, GetMeshModel(part.Model));
                    placements.Add((key, matrix, color));
                }
                // Progress counts against this total in both writing loops and is reset to 0
                // before the scene loop.
                ProgressTotal = placements.Count;
                Progress = 0;

                // UTF8Encoding(false) writes no byte-order mark at the start of the file.
                var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                using (var writer = XmlWriter.Create(_config.OutputFilePath, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("COLLADA", "http://www.collada.org/2005/11/COLLADASchema");
                    writer.WriteAttributeString("version", "1.4.1");
                    WriteAsset(writer);
                    // The camera library and the camera node are written together, only when
                    // camera information was given.
                    if (_cameraInformation != null)
                        WriteCamera(writer);

                    // Writing geometries fills _geometryColors and adds each fixed face colour to
                    // _materials, which the material library and the placements below depend on.
                    writer.WriteStartElement("library_geometries");
                    foreach (var pair in _geometries)
                    {
                        WriteGeometry(writer, pair.Key, pair.Value);
                        if (++Progress % k_PartsPerFrame == 0)
                        {
                            Report("Writing geometries...");
                            await UniTask.Yield();
                        }
                    }
                    writer.WriteEndElement();

                    // Adds the colour of every placement; repeats fold into one material inside
                    // AddMaterial.
                    foreach (var placement in placements)
                        AddMaterial(_colorLibrary.GetColorForLDrawCode(placement.color));
                    // Has to follow the geometry loop, because AddMesh added the fixed face
                    // colours to _materials there.
                    WriteMaterials(writer);

                    writer.WriteStartElement("library_visual_scenes");
                    writer.WriteStartElement("visual_scene");
                    writer.WriteAttributeString("id", "Scene");
                    if (_cameraInformation != null)
                        WriteCameraNode(writer);
                    writer.WriteStartElement("node");
                    // The root node is named from the model's file name, or "model" when it has
                    // none.
                    writer.WriteAttributeString("id", ColladaExportJobUtility.GetIdForModel(ColladaExportJobUtility.FormatName(Model.FileName ?? "model")));
                    // Seams keep touching parts apart for the ray tracer.
                    if (IsForEyeSight)
                        WriteMatrix(writer, ColladaExportJobUtility.GetSeamMatrix(Model));
                    Progress = 0;
                    foreach (var placement in placements)
                    {
                        WritePlacement(writer, placement.key, placement.matrix, placement.color);
                        if (++Progress % k_PartsPerFrame == 0)
                        {
                            Report("Writing the scene...");
                            await UniTask.Yield();
                        }
                    }
                    // These three close the root node, the visual scene and its library, in that
                    // order.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    // The scene refers to the visual scene by its id "Scene".
                    writer.WriteStartElement("scene");
                    writer.WriteStartElement("instance_visual_scene");
                    writer.WriteAttributeString("url", "#Scene");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                Report("Done");
            }
            finally
            {
                // Cleared even when writing throws; the exception still reaches the caller.
                IsRunning = false;
            }
        }

        private void Report(string text)
        {
            _progressUpdate?.Report(new BasicProgressData(ProgressTotal, Progress, text));
        }

        /// <summary>
        /// With logos shown the part's own model is used. Otherwise the library is asked for the
        /// model with the same file name, passing true, and that model is used only when it exists,
        /// is fully loaded and has a face mesh. With no ModelLibrary instance the part's own model
        /// is used.
        /// </summary>
        private LDrawModel GetMeshModel(LDrawModel model)
        {
            if (IsShowLogoOnStud())
                return model;
            LDrawModel simple = ModelLibrary.Instance?.getModelForFileName(model.FileName, true);
            return simple != null && simple.IsFullyLoaded && simple.MeshForFace != null ? simple : model;
        }

        private void WriteAsset(XmlWriter writer)
        {
            // The "s" format gives date and time with no zone, so "Z" is appended to mark the
            // value as UTC.
            string now = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + "Z";
            writer.WriteStartElement("asset");
            writer.WriteElementString("created", now);
            writer.WriteElementString("modified", now);
            // One LDraw unit is 0.4 mm.
            writer.WriteStartElement("unit");
            writer.WriteAttributeString("name", "LDU");
            writer.WriteAttributeString("meter", "0.0004");
            writer.WriteEndElement();
            // Y is the up axis, matching the Unity coordinates of the exported matrices and
            // camera.
            writer.WriteElementString("up_axis", "Y_UP");
            writer.WriteEndElement();
        }

        private void WriteCamera(XmlWriter writer)
        {
            writer.WriteStartElement("library_cameras");
            writer.WriteStartElement("camera");
            writer.WriteAttributeString("id", "Camera");
            writer.WriteStartElement("optics");
            writer.WriteStartElement("technique_common");
            // An orthographic camera writes its size as ymag and a perspective camera writes its
            // field of view as yfov; both also write the aspect ratio.
            if (_cameraInformation.IsOrthographic)
            {
                writer.WriteStartElement("orthographic");
                writer.WriteElementString("ymag", Format(_cameraInformation.OrthographicSize));
            }
            else
            {
                writer.WriteStartElement("perspective");
                writer.WriteElementString("yfov", Format(_cameraInformation.FieldOfView));
            }
            writer.WriteElementString("aspect_ratio", Format(_cameraInformation.Aspect));
            // Near and far planes are fixed at 1 and 100000 in the file's LDraw units, whatever
            // the scene camera uses.
            writer.WriteElementString("znear", "1");
            writer.WriteElementString("zfar", "100000");
            // These five close the projection element, technique_common, optics, camera and
            // library_cameras.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private void WriteCameraNode(XmlWriter writer)
        {
            writer.WriteStartElement("node");
            writer.WriteAttributeString("id", "CameraNode");
            // A COLLADA camera looks down -Z, a Unity camera down +Z.
            WriteMatrix(writer, Matrix4x4.TRS(_cameraInformation.Position, _cameraInformation.Rotation * Quaternion.Euler(0f, 180f, 0f), Vector3.one));
            // Points the node at the camera defined in library_cameras under the id "Camera".
            writer.WriteStartElement("instance_camera");
            writer.WriteAttributeString("url", "#Camera");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Puts the vertices of the plain mesh and the coloured mesh into one position source and
        /// one normal source, then writes one triangles element per material symbol.
        /// </summary>
        private void WriteGeometry(XmlWriter writer, string key, LDrawModel model)
        {
            string id = ColladaExportJobUtility.GetIdForGeometry(key);
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            // Symbol to triangle indices into positions.
            var triangles = new Dictionary<string, List<int>>();
            var colors = new HashSet<Color>();
            // Stored before the meshes are read, so the key has a set even when both meshes are
            // null, and WritePlacement can look it up.
            _geometryColors[key] = colors;
            // The face mesh goes first with no colour set, so all its triangles use the main
            // symbol. The coloured mesh then has its indices shifted past the first mesh's
            // vertices: after 24 face vertices, its index 0 is written as 24.
            AddMesh(model.MeshForFace, null, positions, normals, triangles);
            AddMesh(model.MeshForColoredFace, colors, positions, normals, triangles);

            writer.WriteStartElement("geometry");
            writer.WriteAttributeString("id", id);
            writer.WriteAttributeString("name", key);
            writer.WriteStartElement("mesh");
            WriteSource(writer, ColladaExportJobUtility.GetIdForPositions(id), positions);
            WriteSource(writer, ColladaExportJobUtility.GetIdForNormals(id), normals);
            writer.WriteStartElement("vertices");
            writer.WriteAttributeString("id", ColladaExportJobUtility.GetIdForVertices(id));
            // An offset of -1 leaves out the offset attribute, which the vertices element's input
            // does not carry.
            WriteInput(writer, "POSITION", ColladaExportJobUtility.GetIdForPositions(id), -1);
            writer.WriteEndElement();
            foreach (var group in triangles)
            {
                writer.WriteStartElement("triangles");
                writer.WriteAttributeString("material", group.Key);
                // The count is in triangles, so a list of 36 indices gives a count of 12.
                writer.WriteAttributeString("count", (group.Value.Count / 3).ToString(CultureInfo.InvariantCulture));
                // VERTEX and NORMAL share offset 0, so each corner has one index into both
                // sources; this works because positions and normals are appended in step.
                WriteInput(writer, "VERTEX", ColladaExportJobUtility.GetIdForVertices(id), 0);
                WriteInput(writer, "NORMAL", ColladaExportJobUtility.GetIdForNormals(id), 0);
                writer.WriteElementString("p", string.Join(" ", group.Value));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// With a colour set, the faces keep their vertex colours, which are added to it.
        /// </summary>
        private void AddMesh(Mesh mesh, HashSet<Color> ownColors, List<Vector3> positions, List<Vector3> normals, Dictionary<string, List<int>> triangles)
        {
            if (mesh == null)
                return;
            // Indices of this mesh are shifted by the number of vertices already added from an
            // earlier mesh.
            int offset = positions.Count;
            Vector3[] vertices = mesh.vertices;
            Vector3[] meshNormals = mesh.normals;
            Color[] colors = mesh.colors;
            positions.AddRange(vertices);
            // Without one normal per vertex, zero vectors are added in their place, so normals
            // stay the same length as positions and shared indices remain valid.
            normals.AddRange(meshNormals.Length == vertices.Length ? meshNormals : new Vector3[vertices.Length]);

            int[] indices = mesh.triangles;
            // Steps a whole triangle at a time; one or two trailing indices that do not form a
            // triangle are not written.
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                string symbol = k_MainColorSymbol;
                // A triangle takes the colour of its first vertex, and only when the mesh has one
                // colour per vertex; otherwise it stays on the main symbol. That colour is also
                // added as a material and to the geometry's fixed colours.
                if (ownColors != null && colors.Length == vertices.Length)
                {
                    AddMaterial(colors[indices[i]]);
                    ownColors.Add(colors[indices[i]]);
                    symbol = ColladaExportJobUtility.GetSymbol(colors[indices[i]]);
                }
                // The index list for a symbol is created the first time a triangle uses it.
                if (!triangles.TryGetValue(symbol, out List<int> list))
                    triangles.Add(symbol, list = new List<int>());
                // Counter-clockwise output reverses each triangle.
                if (_config.IsClockwise)
                    list.AddRange(new[] { offset + indices[i], offset + indices[i + 1], offset + indices[i + 2] });
                else
                    list.AddRange(new[] { offset + indices[i + 2], offset + indices[i + 1], offset + indices[i] });
            }
        }

        private void AddMaterial(Color color)
        {
            // Keyed by the id derived from the colour, so two colours giving the same id keep the
            // first colour added.
            string id = ColladaExportJobUtility.GetIdForMaterial(color);
            if (!_materials.ContainsKey(id))
                _materials.Add(id, color);
        }

        /// <summary>
        /// Both libraries are built from the same dictionary, so every material has a matching
        /// effect.
        /// </summary>
        private void WriteMaterials(XmlWriter writer)
        {
            writer.WriteStartElement("library_effects");
            foreach (Color color in _materials.Values)
            {
                writer.WriteStartElement("effect");
                writer.WriteAttributeString("id", ColladaExportJobUtility.GetIdForEffect(color));
                writer.WriteStartElement("profile_COMMON");
                writer.WriteStartElement("technique");
                writer.WriteAttributeString("sid", "common");
                writer.WriteStartElement("phong");
                writer.WriteStartElement("diffuse");
                // The diffuse colour carries all four channels, and alpha is also written as the
                // transparency value.
                writer.WriteElementString("color", Format(color.r) + " " + Format(color.g) + " " + Format(color.b) + " " + Format(color.a));
                writer.WriteEndElement();
                writer.WriteStartElement("transparency");
                writer.WriteElementString("float", Format(color.a));
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("library_materials");
            foreach (var pair in _materials)
            {
                writer.WriteStartElement("material");
                writer.WriteAttributeString("id", pair.Key);
                writer.WriteStartElement("instance_effect");
                writer.WriteAttributeString("url", "#" + ColladaExportJobUtility.GetIdForEffect(pair.Value));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WritePlacement(XmlWriter writer, string key, Matrix4x4 matrix, int colorCode)
        {
            // The colour code becomes a Color again here, giving the same material id that
            // AddMaterial stored for it before WriteMaterials.
            Color color = _colorLibrary.GetColorForLDrawCode(colorCode);
            writer.WriteStartElement("node");
            WriteMatrix(writer, matrix);
            writer.WriteStartElement("instance_geometry");
            writer.WriteAttributeString("url", "#" + ColladaExportJobUtility.GetIdForGeometry(key));
            writer.WriteStartElement("bind_material");
            writer.WriteStartElement("technique_common");
            // Binds the main symbol to this placement's colour and each fixed colour symbol of the
            // geometry to its own material, so the same geometry shows in each placement's colour.
            WriteInstanceMaterial(writer, k_MainColorSymbol, ColladaExportJobUtility.GetIdForMaterial(color));
            // The lookup throws if the key was never written as a geometry; ExportAsync writes
            // every geometry before any placement.
            foreach (Color own in _geometryColors[key])
                WriteInstanceMaterial(writer, ColladaExportJobUtility.GetSymbol(own), ColladaExportJobUtility.GetIdForMaterial(own));
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void WriteInstanceMaterial(XmlWriter writer, string symbol, string materialId)
        {
            writer.WriteStartElement("instance_material");
            writer.WriteAttributeString("symbol", symbol);
            writer.WriteAttributeString("target", "#" + materialId);
            writer.WriteEndElement();
        }

        private void WriteMatrix(XmlWriter writer, Matrix4x4 matrix)
        {
            writer.WriteElementString("matrix", ColladaExportJobUtility.MatrixToString(matrix, _config.IsRightHanded));
        }

        private static void WriteSource(XmlWriter writer, string id, List<Vector3> values)
        {
            writer.WriteStartElement("source");
            writer.WriteAttributeString("id", id);
            writer.WriteStartElement("float_array");
            writer.WriteAttributeString("id", id + "-array");
            // The array count is in floats and the accessor count in vectors: 8 positions give 24
            // and 8.
            writer.WriteAttributeString("count", (values.Count * 3).ToString(CultureInfo.InvariantCulture));
            writer.WriteString(string.Join(" ", values.Select(v => Format(v.x) + " " + Format(v.y) + " " + Format(v.z))));
            writer.WriteEndElement();
            writer.WriteStartElement("technique_common");
            writer.WriteStartElement("accessor");
            writer.WriteAttributeString("source", "#" + id + "-array");
            writer.WriteAttributeString("count", values.Count.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("stride", "3");
            foreach (string axis in new[] { "X", "Y", "Z" })
            {
                writer.WriteStartElement("param");
                writer.WriteAttributeString("name", axis);
                writer.WriteAttributeString("type", "float");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void WriteInput(XmlWriter writer, string semantic, string source, int offset)
        {
            writer.WriteStartElement("input");
            writer.WriteAttributeString("semantic", semantic);
            writer.WriteAttributeString("source", "#" + source);
            if (offset >= 0)
                writer.WriteAttributeString("offset", offset.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        private static string Format(float value)
        {
            // G9 keeps enough digits for a float to read back to the same value, and the invariant
            // culture keeps a dot as the decimal point in every locale.
            return value.ToString("G9", CultureInfo.InvariantCulture);
        }
    }
}
