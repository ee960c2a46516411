using System.Globalization;
using System.IO;
using UnityEngine;

namespace Script.Services.ColladaExport
{
    //
    // Functions to support the ColladaExportJob.
    //
    public static class ColladaExportJobUtility
    {
        //
        // Convert a unity Matrix4x4 into a string that can be used in Collada files.
        // Note: uses a lot of decimal places, so the resulting model is accurate.
        // If isRightHanded is false, we'll apply a transformation to convert the matrix
        // from right handed to left handed coordinates
        //
        public static string MatrixToString(Matrix4x4 matrix, bool isRightHanded = true)
        {
            // Swaps Y and Z in position and rotation and negates the rotation vector part. Scale
            // is kept from lossyScale, which drops any shear.
            if (!isRightHanded)
            {
                var rotation = matrix.rotation;
                var position = matrix.GetPosition();
                matrix = Matrix4x4.TRS(new Vector3(position.x, position.z, position.y),
                    new Quaternion(-rotation.x, -rotation.z, -rotation.y, rotation.w), matrix.lossyScale);
            }

            string result =
                string.Format(CultureInfo.InvariantCulture,
                    "{0:G29} {1:G29} {2:G29} {3:G29} {4:G29} {5:G29} {6:G29} {7:G29} {8:G29} {9:G29} {10:G29} {11:G29} {12:G29} {13:G29} {14:G29} {15:G29}",
                    matrix.m00, matrix.m01, matrix.m02, matrix.m03,
                    matrix.m10, matrix.m11, matrix.m12, matrix.m13,
                    matrix.m20, matrix.m21, matrix.m22, matrix.m23,
                    matrix.m30, matrix.m31, matrix.m32, matrix.m33);
            return result;
        }

        // Seams are little gaps we create between visually identical parts
        // to prevent raytracing errors. Having 2 sets of geometry occupying the same
        // space REALLY messes with bullet raytracing. We don't want to physically move the
        // parts, because that would mess with the materials and the dimensions of the parts.
        // So we create this seam matrix which is not at the top of the hierarchy, but rather
        // as a parent to each part name node. That way we move only the individual parts
        // and not the materials.

        // The model consists of 2 axis aligned bounding boxes: a min, and a max. We'll sample
        // one of these corner vertices in the model, and we'll build the seam matrix so that
        // when we transform that vertex by the seam matrix, the vertex moves that amount
        // toward the center of the model. This creates a moderate amount of shrinking acros the entire model.

        public static Matrix4x4 GetSeamMatrix(LDrawModel model)
        {
            Vector3 min = model.Bounds.min;
            Vector3 max = model.Bounds.max;
            Vector3 dimensions = max - min;
            Vector3 center = (min + max) / 2.0f;

            const float seamOffset = 0.25f;

            float xScale = 0;
            float yScale = 0;
            float zScale = 0;

            float xTranslate = 0;
            float yTranslate = 0;
            float zTranslate = 0;

            float x = dimensions[0];
            float y = dimensions[1];
            float z = dimensions[2];

            float cx = center[0];
            float cy = center[1];
            float cz = center[2];

            if (x != 0)
            {
                // Example: width 10 gives scale 0.975, shrinking that axis by 0.25 units in all.
                xScale = 1 - seamOffset / x;
            }

            if (y != 0)
            {
                yScale = 1 - seamOffset / y;
            }

            if (z != 0)
            {
                zScale = 1 - seamOffset / z;
            }

            if (x != 0 && cx != 0)
            {
                // Equals seamOffset * cx / x, which shifts the scaled center back toward where it
                // was; a zero center needs no shift.
                xTranslate = seamOffset / (x / cx);
            }

            if (y != 0 && cy != 0)
            {
                yTranslate = seamOffset / (y / cy);
            }

            if (z != 0 && cz != 0)
            {
                zTranslate = seamOffset / (z / cz);
            }

            // In case the model is sitting in the middle of the origin, it has zero center in those
            // dimensions, and this section optimizes for that situation, so we don't scale the model.
            if (xScale <= 0)
            {
                xScale = 1;
                xTranslate = 0;
            }

            if (yScale <= 0)
            {
                yScale = 1;
                yTranslate = 0;
            }

            if (zScale <= 0)
            {
                zScale = 1;
                zTranslate = 0;
            }

            // Affine scale-and-translate matrix whose translation sits in the fourth column.
            Matrix4x4 seamMatrix = new Matrix4x4();
            seamMatrix.SetRow(0, new Vector4(xScale, 0, 0, xTranslate));
            seamMatrix.SetRow(1, new Vector4(0, yScale, 0, yTranslate));
            seamMatrix.SetRow(2, new Vector4(0, 0, zScale, zTranslate));
            seamMatrix.SetRow(3, new Vector4(0, 0, 0, 1));

            return seamMatrix;
        }

        // Convert a Unity Vector3 into a Collada friendly string
        public static string Vector3ToString(Vector3 vector)
        {
            return string.Format("{0:G29} {1:G29} {2:G29}", vector.x, vector.y, vector.z);
        }

        // InIDMapper, we (should) keep track of LDraw file names + Studio color codes. That's because if you
        // have the same physical part in two colors, Unity thinks these are separate parts but with the
        // same file name. Lookups gets confused by part name, which is why we use the file name.
        // Unfortunately the keys in the map are all lowercase for ignore-case lookups.
        // So this helper function tries to keeps a lowercased file name (which may be the Studio part name, or
        // the LDraw name, which is why we have fallback logic built in.)

        // GetIDForPart() takes a partName as a paramter, and internally calls this function to lowercase it
        // and to synthesize a slightly better lookup name.

        public static string PartNameForDictionary(LDrawPart part)
        {
            // ToLower uses the current culture, so the keys it makes can differ between locales.
            string result = part.PartName.ToLower();
            if (result.EndsWith(".dat"))
            {
                // Only names ending in .dat are cut down to the file name.
                result = LDrawPathLibrary.extractFileNameFromPath(result);
            }

            return result;
        }

        // Collada strings can and should avoid unusual punctuation characters like +, -, (, ), period, comma, etc.
        // So we "format" strings by replacing those unusual characters with a less punctuation-filled equivalent string.
        public static string FormatName(string partName)
        {
            // Appends to a string in a loop, so the cost grows with the square of the name length.
            string result = "";

            // Iterate through every character in strings
            for (int i = 0; i < partName.Length; i++)
            {
                // Determine the character
                char c = partName[i];

                string add;

                // If the char is 0-9 or a-z or A-Z or '-', then it's a friendly char, and we don't need to modify it.
                if (((c >= '0' && c <= '9') ||
                     (c >= 'a' && c <= 'z') ||
                     (c >= 'A' && c <= 'Z') ||
                     (c == '-')))
                {
                    add = c.ToString();
                }
                // If the char is _ then it's already friendly (for metadata reasons), so we leave it
                // and we double it.
                else if ((c == '_'))
                {
                    // Doubling _ keeps original underscores apart from the single underscores that
                    // wrap encoded characters.
                    add = "__";
                }
                // Space and tab become __ as well
                else if ((c == ' ' || c == '\t'))
                {
                    // Space, tab and _ all become __, so names that differ only in these
                    // characters map to the same id.
                    add = "__";
                }
                // Replace periods with _dot_
                else if ((c == '.'))
                {
                    add = "_dot_";
                }
                else
                {
                    // convert remaining characters to hex and put underscores on either side.
                    add = "_" + string.Format("{0:X}", System.Convert.ToInt32(c)) + "_";
                }

                result += add;
            }

            // Return the new formatted name.
            return result;
        }

        // We have a couple of techniques for reducing geometry in Collada.
        // 1) If we meet a big list of triangles, we export them in "bite sized pieces" as list of lists of triangles.
        //    In this way, the same material can be applied to many parts.
        // 2) The model can bunch a group of parts and each will get a transformation. This means that the most
        //    common parts, when repeated with same orientation, will get exported ONE time to the geometry section.

        // The following functions create textual id strings for nodes in the Collada file, so that we can have
        // deterministic behavior when cross-linking nodes from inside the Model "scene" section to the "geometry"
        // section, both of which reference different nodes in the XML document.



        // ID for the "step" node. While making steps mode, it's very convenient to have a way to get these node id's
        // so that we can render parts from a step file without doing an XPathQuery against the whole document.
        public static string GetIdForStepNode(string nodeId, int index)
        {
            // Example: node "A" at index 3 gives "Step-A-3".
            return "Step-" + nodeId + "-" + index.ToString();
        }

        // For recursive models, we export them with "inner-" nodes for performance reasons in XML traversal.
        // That makes it easier to go from a big block of parts to 2 mini "half" models
        // and from there to 4 models, and so on. It also makes the structure
        // of the XML file resemble the structure of the actual 3D model, which
        // is nice for readability.
        public static string GetIdForInnerNode(string nodeId, int index)
        {
            return "Inner-" + nodeId + "-" + index.ToString();
        }

        // This is the string-based id for a geometry section.
        // Recall that transformations are stored in the "scene" section of the model file,
        // while geometry is stored in the "geometry" section. Nodes in the scene section
        // reference geometry sections. Some Geometry nodes are referenced multiple times
        // by scene nodes with different transformations.
        // Each geometry node has a unique id string based on key, which is based on the
        // part name and studio part code.
        public static string GetIdForGeometry(string key)
        {
            return "Part-" + key;
        }

        public static string GetIdForModel(string key)
        {
            return "Model-" + key;
        }

        public static string GetIdForImage(string key)
        {
            return "Image-" + key;
        }

        public static string GetFileNamePrefixForImage(string daeFileName)
        {
            string colladaFileNameWithoutExtension = Path.GetFileNameWithoutExtension(daeFileName);
            // Example: "car.dae" gives "car-Tex".
            string fileName = colladaFileNameWithoutExtension + "-" + "Tex";
            return fileName;
        }

        // To support textured parts, we export geometry as verts + uvmap.
        // Each has a unique string based on the geometry id string above.

        public static string GetIdForPositions(string idPrefix)
        {
            return idPrefix + "-pos";
        }

        public static string GetIdForNormals(string idPrefix)
        {
            return idPrefix + "-norm";
        }

        public static string GetIdForVertices(string idPrefix)
        {
            return idPrefix + "-vert";
        }

        public static string GetIdForUVMap(string idPrefix)
        {
            return idPrefix + "-uvmap";
        }

        //
        // Retrive the ID's for materials (colors), based on an int value
        //
        public static string GetIdForMaterial(string studioColorCodeStr)
        {
            return "material_id_" + studioColorCodeStr;
        }

        public static string GetIdForMaterial(int studioColorCode)
        {
            return GetIdForMaterial(studioColorCode.ToString());
        }

        public static string GetIdForMaterial(Color color)
        {
            return GetIdForMaterial(GetStringForColor(color));
        }

        //
        // These are colors that can be applied to materials
        // in the Collada file so that a color filter can be applied
        // without visibly changing the model
        // [ studio color ID + "-fx" ]
        //
        public static string GetIdForEffect(string studioColorCodeStr)
        {
            return "effect_id_" + studioColorCodeStr + "-fx";
        }

        public static string GetIdForEffect(Color color)
        {
            return GetIdForEffect(GetStringForColor(color));
        }

        // Symbols used in instance_material
        // See: https://www.khronos.org/files/collada_spec_1_5.pdf chapter 7
        public static string GetSymbol(Color color)
        {
            return "sym_" + GetStringForColor(color);
        }

        public static string GetSymbol(string studioColorCodeStr)
        {
            return "sym_" + studioColorCodeStr;
        }

        // Convert a color into it's string representation for the model file
        public static string GetStringForColor(Color color)
        {
            // Rounds each channel to two decimals, so colors closer than 0.005 share material,
            // effect and symbol ids. The result also depends on the current culture's decimal
            // separator.
            return string.Format("RGBA-{0:f2}-{1:f2}-{2:f2}-{3:f2}", color.r, color.g, color.b, color.a);
        }
    }
}
