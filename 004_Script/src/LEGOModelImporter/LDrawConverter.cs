/*
 * Converts a parsed LDraw file into an LXFML XmlDocument in two passes that share this instance's
 * fields. ConvertLDrawToLXFML first resets all per-run state and loads two XML translation tables
 * (id mappings, per-id corrective transforms, decorations and multi-part assemblies).
 * ParseLDrawModel then walks the model's steps recursively, turning each sub-part into a Brick
 * with one or more Parts and storing bricks, groups and camera views per step, keyed by the step
 * plus its access path. The output pass writes Cameras, Bricks, GroupSystems and
 * BuildingInstruction in that order, and bricks must come before groups and steps because
 * OutputBrickLXFML assigns the brick refIDs they reference. Problems met along the way go into
 * string lists that GetErrors and the PartInfo properties report after the run.
 */
using UnityEngine; 
using System.Collections.Generic; 
using System.Xml; 
using System.Text.RegularExpressions; 
using System.IO; 
using Script.Supports;  
using Script.UI_Script.Exporter; 
using Studio.Common;
  
namespace LEGOModelImporter 
{ 
	/// <summary>
	/// All conversion state lives in instance fields, so one instance cannot run two conversions at
	/// once; each call to ConvertLDrawToLXFML replaces that state, and the report properties
	/// describe only the latest run.
	/// </summary>
	public class LDrawConverter : ILDrawConverter 
	{ 
		/// <summary>
		/// One output brick. An ordinary part holds a single Part, assemblies and flattened
		/// assemblies hold several, and a submodel reference becomes a Brick with no parts whose
		/// subModelPartTransform places the nested model.
		/// </summary>
		class Brick 
		{ 
			/// <summary>
			/// Set only in OutputBrickLXFML from currentBrickRefId; groups and steps read it
			/// afterwards, so it stays 0 until bricks are written.
			/// </summary>
			public int refId; 
			public string designID; 
			public List<Part> parts = new List<Part>(); 
			public LDrawPart ldrawPart; 
			public Matrix4x4 subModelPartTransform; 
		} 
		 
		/// <summary>
		/// One rigid part inside a brick; its transformation is relative to the enclosing submodel,
		/// and OutputBrickLXFML multiplies in the submodel placements.
		/// </summary>
		class Part 
		{ 
			public int refId; 
			public Matrix4x4 transformation; 
			public string designID; 
			/// <summary>
			/// Holds the ColorLibrary colour code as a string, or the raw LDraw code when the
			/// library has no match.
			/// </summary>
			public string materialID; 
			/// <summary>
			/// Empty unless the part came from a Decoration mapping in ldraw.xml.
			/// </summary>
			public string decoration; 
		} 
		 
		/// <summary>
		/// One sub-part of an assembly from ldrawassembly.xml: its file name with extension, its
		/// colour code and its offset inside the assembly.
		/// </summary>
		class AssemblyPart 
		{ 
			public int refId; 
			public Matrix4x4 transformation; 
			public string ldrawID; 
			public string ldrawMaterialID; 
		} 
		 
		class SubModelReference 
		{ 
			public string name; 
			public int referenceNumber; 
			public Matrix4x4 transformation; 
		} 
		 
		class SubModel 
		{ 
			public LDrawModel ldrawModel; 
			public string name; 
			public int refId; 
			public List<Brick> bricks = new List<Brick>(); 
			public List<SubModelReference> subModelReferences = new List<SubModelReference>(); 
		} 
		 
		class Step 
		{ 
			public int refId; 
			public string name; 
			public CameraControlInfo cameraControlInfo; 
			public List<Brick> bricks = new List<Brick>(); 
			public List<SubModel> subModels = new List<SubModel>(); 
		} 
		 
		/// <summary>
		/// One group per LDraw step; bricks is the same list object stored for that step in
		/// serializedStepToBricksDic, and subGroups holds the groups of submodels referenced in
		/// that step.
		/// </summary>
		class Group 
		{ 
			public int refId; 
			public string name; 
			public List<Brick> bricks = new List<Brick>(); 
			public List<Group> subGroups = new List<Group>(); 
		} 
		 
		/// <summary>
		/// Fixed at 5.0, matching the versionMajor and versionMinor attributes written on the LXFML
		/// root element.
		/// </summary>
		public LXFMLVersion LXFMLVersion { get { return LXFMLVersion.Version5_0; } } 
		 
		/// <summary>
		/// Running refID counters, reset at the start of each conversion; groups start at 1, and
		/// bricks, parts, steps and sub-builds start at 0.
		/// </summary>
		int currentGroupRefId; 
		int currentBrickRefId; 
		int currentPartRefId; 
		int currentStepRefId;
        int currentSubBuildRefId;
		List<SubModel> subModels; 
		Dictionary<LDrawModel, SubModel> ldrawModelToSubModelDic; 
		Dictionary<LDrawPart, Brick> ldrawPartToBrickDic; 
		/// <summary>
		/// The key is a step plus the chain of submodel part references leading to it, so a
		/// submodel placed twice gets a separate entry for each placement.
		/// </summary>
		Dictionary<Ins_SerializedLDrawStep, List<Brick>> serializedStepToBricksDic;
		/// <summary>
		/// Only steps with a camera view get an entry; OutputStepLXFML treats a missing entry as a
		/// standard camera.
		/// </summary>
		Dictionary<Ins_SerializedLDrawStep, CameraControlInfo> serializedStepToFlattenCameraInfo;
		/// <summary>
		/// List order gives the camera refIDs: index 0 is the viewport camera when one existed,
		/// then one entry per step with its own camera, in parse order.
		/// </summary>
		List<CameraControlInfo> cameraInfoList; 
		SubModel currentlyParsingSubModel; 
		/// <summary>
		/// Counts references per submodel name in ParseLDrawLine, so repeated references get
		/// numbers 0, 1, 2 and so on.
		/// </summary>
		Dictionary<string, int> subModelReferenceCount; 
		/// <summary>
		/// Root groups, one per step of the main model; nested steps hang below them as subGroups.
		/// </summary>
		List<Group> brickGroups; 
		 
		/// <summary>
		/// Loaded from ldraw.xml on each conversion: LDraw file name with extension mapped to a
		/// design ID. Brick, Transformation, Assembly and Decoration entries all write here, and
		/// later entries overwrite earlier ones.
		/// </summary>
		Dictionary<string, string> LDrawBrickToLEGOBrick; 
		/// <summary>
		/// LDraw file name mapped to a (design ID, decoration) pair from Decoration entries; a hit
		/// skips the suffix stripping in AddPartToBrick.
		/// </summary>
		Dictionary<string, System.Collections.Generic.KeyValuePair<string, string>> LDrawBrickToLEGODecorationBrick; 
		/// <summary>
		/// Corrective transform per file name, right-multiplied onto a part's matrix; each one is
		/// also stored under its mapped design ID plus .dat.
		/// </summary>
		Dictionary<string, Matrix4x4> LDrawBrickToTransformation; 
		/// <summary>
		/// From ldrawassembly.xml: assembly file name mapped to its list of sub-parts.
		/// </summary>
		Dictionary<string, List<AssemblyPart>> LDrawAssembly; 
		 
		/// <summary>
		/// Report lists, recreated on each conversion and filled during parsing; a name can appear
		/// many times, once per occurrence.
		/// </summary>
		List<string> missingAssemblies; 
		List<string> missingDecorations; 
		List<string> missingStickers; 
		List<string> missingMaterials; 
		List<string> legacyMaterials; 
		List<string> nonexistingParts; 
		List<string> changedParts; 
		List<string> legacyParts; 
		List<string> missingParts;

		/// <summary>
		/// Built once per converter instance on first use and never rebuilt, so files added later
		/// are not seen by this instance.
		/// </summary>
		private HashSet<string> m_ExistingLegoPartsSet;
		private HashSet<string> ExistingLegoPartsSet
        {
            get
            {
				if (m_ExistingLegoPartsSet == null)
                {
					LoadExistingLegoPartsSet();
                }
				return m_ExistingLegoPartsSet;
            }
        }
		string mainModelName; 
		bool hasDefaultCameraForBricks;

		/// <summary>
		/// Each report property builds a fresh list from the last run's names, turning each name
		/// into a file name with .dat and filling the mapped design ID and the library description
		/// when they are found. These properties must be read after a conversion, because the lists
		/// are null before the first one.
		/// </summary>
		public List<PartInfo> NonExistingPartInfoList
		{
            get
            {
				var result = new List<PartInfo>();
				foreach (var item in nonexistingParts)
				{
					PartInfo blPart = new PartInfo();
					var filename = item + ".dat";
					blPart.ldrawItemNo = filename;
					// The mapping key includes the extension, so a name stored as 3001 is looked
					// up as 3001.dat.
					LDrawBrickToLEGOBrick.TryGetValue(filename, out blPart.lddItemNo);
					LDrawModel model = ModelLibrary.Instance.getModelForFileName(filename, false);
                    // A null model leaves description unset.
                    if (model != null)
                    {
						blPart.description = model.Description;
                    }
					result.Add(blPart);
				}
				return result;
			}
        }

		public List<PartInfo> MissingPartInfoList
		{
			get
			{
				var result = new List<PartInfo>();
				foreach (var item in missingParts)
				{
					PartInfo blPart = new PartInfo();
					var filename = item + ".dat";
					blPart.ldrawItemNo = filename;
					// Here the mapping is looked up by the bare name without .dat, unlike the
					// other report properties.
					LDrawBrickToLEGOBrick.TryGetValue(item, out blPart.lddItemNo);
					LDrawModel model = ModelLibrary.Instance.getModelForFileName(filename, false);
					if (model != null)
					{
						blPart.description = model.Description;
					}
					result.Add(blPart);
				}
				return result;
			}
		}

		public List<PartInfo> MissingAssemblyInfoList
		{
			get
			{
				var result = new List<PartInfo>();
				foreach (var item in missingAssemblies)
				{
					PartInfo blPart = new PartInfo();
					var filename = item + ".dat";
					blPart.ldrawItemNo = filename;
					LDrawBrickToLEGOBrick.TryGetValue(filename, out blPart.lddItemNo);
					LDrawModel model = ModelLibrary.Instance.getModelForFileName(filename, false);
					if (model != null)
					{
						blPart.description = model.Description;
					}
					result.Add(blPart);
				}
				return result;
			}
		}

		public List<PartInfo> MissingDecorationsInfoList
		{
			get
			{
				var result = new List<PartInfo>();
				foreach (var item in missingDecorations)
				{
					PartInfo blPart = new PartInfo();
					var filename = item + ".dat";
					blPart.ldrawItemNo = filename;
					LDrawBrickToLEGOBrick.TryGetValue(filename, out blPart.lddItemNo);
					LDrawModel model = ModelLibrary.Instance.getModelForFileName(filename, false);
					if (model != null)
					{
						blPart.description = model.Description;
					}
					result.Add(blPart);
				}
				return result;
			}
		}

		public List<PartInfo> MissingStickersInfoList
		{
			get
			{
				var result = new List<PartInfo>();
				foreach (var item in missingStickers)
				{
					PartInfo blPart = new PartInfo();
					var filename = item + ".dat";
					blPart.ldrawItemNo = filename;
					LDrawBrickToLEGOBrick.TryGetValue(filename, out blPart.lddItemNo);
					LDrawModel model = ModelLibrary.Instance.getModelForFileName(filename, false);
					if (model != null)
					{
						blPart.description = model.Description;
					}
					result.Add(blPart);
				}
				return result;
			}
		}

		/// <summary>
		/// Breadth-first walk: each dequeued directory queues its subdirectories and records every
		/// .fbx file name without its extension. One leading 'm' is dropped, so m3001.fbx and
		/// 3001.fbx both add 3001.
		/// </summary>
		private void LoadExistingLegoPartsSet()
        {
			m_ExistingLegoPartsSet = new HashSet<string>();
			Queue<string> directories = new Queue<string>();
			var studioLEGODir = Path.Combine(StudioPathBase<Script.Supports.StudioPath.CachedApplicationDataDirectory>.Instance.Path, "LEGO");
            // If the folder is absent, the set stays empty, and the existence check below then
            // treats every part as existing.
            if (Directory.Exists(studioLEGODir))
            {
				directories.Enqueue(studioLEGODir);
            }
            while (directories.Count > 0)
            {
				var directory = directories.Dequeue();
				var subDirs = Directory.GetDirectories(directory);
                foreach (var dir in subDirs)
                {
					directories.Enqueue(dir);
                }
				var files = Directory.GetFiles(directory, "*.fbx");
                foreach (var file in files)
                {
					var fileName = Path.GetFileNameWithoutExtension(file);
					var addingName = fileName;
                    if (fileName.StartsWith("m"))
                    {
						addingName = fileName.Substring(1);
					}
					m_ExistingLegoPartsSet.Add(addingName);
                }
			}
        }

        /// <summary>
        /// Checks a design ID, after mapping, against the cached file names.
        /// </summary>
        private bool IsExistLegoPart(string designID)
        {
            // With an empty set, nothing is ever reported as nonexisting.
            if (ExistingLegoPartsSet.Count == 0)
            {
				//模型还没初始化
				return true;
            }
			return ExistingLegoPartsSet.Contains(designID);
        }

		/// <summary>
		/// Entry point. The translation tables must be loaded before ParseLDrawFile, since
		/// AddPartToBrick reads all four maps, and parsing must finish before any output.
		/// ldrawfile.SubModels[0] is taken as the main model for both parsing and output.
		/// </summary>
		public System.Xml.XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name) 
		{   
			// Resets every per-run field so that repeated calls on one instance do not mix
			// results.
			currentGroupRefId = 1; 
			currentBrickRefId = 0; 
			currentPartRefId = 0; 
			currentStepRefId = 0;
            currentSubBuildRefId = 0;
			subModels = new List<SubModel>(); 
			ldrawModelToSubModelDic = new Dictionary<LDrawModel, SubModel>(); 
			serializedStepToBricksDic = new Dictionary<Ins_SerializedLDrawStep, List<Brick>>(); 
			serializedStepToFlattenCameraInfo = new Dictionary<Ins_SerializedLDrawStep, CameraControlInfo>();
			cameraInfoList = new List<CameraControlInfo>(); 
			ldrawPartToBrickDic = new Dictionary<LDrawPart, Brick>(); 
			currentlyParsingSubModel = null; 
			subModelReferenceCount = new Dictionary<string, int>(); 
			brickGroups = new List<Group>(); 
			 
			missingAssemblies = new List<string>(); 
			missingDecorations = new List<string>(); 
			missingStickers = new List<string>(); 
			missingMaterials = new List<string>(); 
			legacyMaterials = new List<string>(); 
			nonexistingParts = new List<string>(); 
			changedParts = new List<string>();
			legacyParts = new List<string>();
			missingParts = new List<string>();

			/************** Loading translation file ***********/ 
			var translationXML = File.ReadAllText(StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + "/data/ldraw.xml"); 
			 
			// Parses the table read above; malformed XML throws from LoadXml and stops the
			// conversion before any output.
			var xmlDoc = new System.Xml.XmlDocument(); 
			xmlDoc.LoadXml(translationXML); 
			 
			var root = xmlDoc.DocumentElement; 
			 
			LDrawBrickToLEGOBrick = new Dictionary<string, string>(); 
			// Brick entries are plain id mappings. Every section skips entries whose type is
			// from_lego; here a duplicate logs a warning and the last entry wins.
			foreach (XmlNode node in root.SelectNodes("Brick")) 
			{ 
				if (node.Attributes["type"].Value != "from_lego") 
				{ 
					if (LDrawBrickToLEGOBrick.ContainsKey(node.Attributes["ldraw"].Value)) 
					{ 
						UnityEngine.Debug.LogWarning("Duplicate brick mapping"); 
					} 
					LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] = node.Attributes["lego"].Value; 
				} 
			} 
			 
			LDrawBrickToTransformation = new Dictionary<string, Matrix4x4>(); 
			// Transformation entries both map the id and carry a corrective transform; their
			// mapping overwrites without any warning, unlike the Brick section.
			foreach (XmlNode node in root.SelectNodes("Transformation")) 
			{ 
				if (node.Attributes["type"].Value != "from_lego") 
				{ 
					LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] = node.Attributes["lego"].Value; 
					 
					// The code treats the angle as radians and converts it for AngleAxis, so angle
					// 1.5708 about (0,1,0) becomes a 90 degree turn about Y. Scale is fixed at
					// one.
					Matrix4x4 matrix = Matrix4x4.TRS(new Vector3( 
						float.Parse(node.Attributes["tx"].Value, System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(node.Attributes["ty"].Value, System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(node.Attributes["tz"].Value, System.Globalization.CultureInfo.InvariantCulture)), 
						Quaternion.AngleAxis(float.Parse(node.Attributes["angle"].Value, System.Globalization.CultureInfo.InvariantCulture) * Mathf.Rad2Deg, 
							new Vector3(
								float.Parse(node.Attributes["ax"].Value, System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(node.Attributes["ay"].Value, System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(node.Attributes["az"].Value, System.Globalization.CultureInfo.InvariantCulture))), 
						Vector3.one); 
					// The first transform for an id is kept, and it is also registered under the
					// mapped design ID plus .dat unless that key already exists.
					if (!LDrawBrickToTransformation.ContainsKey(node.Attributes["ldraw"].Value)) 
					{
						LDrawBrickToTransformation.Add(node.Attributes["ldraw"].Value, matrix); 
						if (LDrawBrickToLEGOBrick.ContainsKey(node.Attributes["ldraw"].Value) 
							&& !LDrawBrickToTransformation.ContainsKey(LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] + ".dat")) 
						{ 
							LDrawBrickToTransformation.Add(LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] + ".dat", matrix); 
						} 
					} 
					else 
					{ 
						// A later entry with the same id is ignored; a warning is logged only if
						// any of the 16 elements differ beyond Mathf.Approximately.
						var prevTransformation = LDrawBrickToTransformation[node.Attributes["ldraw"].Value]; 
						if (!Mathf.Approximately(prevTransformation.m00, matrix.m00) 
							|| !Mathf.Approximately(prevTransformation.m10, matrix.m10) 
							|| !Mathf.Approximately(prevTransformation.m20, matrix.m20) 
							|| !Mathf.Approximately(prevTransformation.m30, matrix.m30) 
							|| !Mathf.Approximately(prevTransformation.m01, matrix.m01) 
							|| !Mathf.Approximately(prevTransformation.m11, matrix.m11) 
							|| !Mathf.Approximately(prevTransformation.m21, matrix.m21) 
							|| !Mathf.Approximately(prevTransformation.m31, matrix.m31) 
							|| !Mathf.Approximately(prevTransformation.m02, matrix.m02) 
							|| !Mathf.Approximately(prevTransformation.m12, matrix.m12) 
							|| !Mathf.Approximately(prevTransformation.m22, matrix.m22) 
							|| !Mathf.Approximately(prevTransformation.m32, matrix.m32) 
							|| !Mathf.Approximately(prevTransformation.m03, matrix.m03) 
							|| !Mathf.Approximately(prevTransformation.m13, matrix.m13) 
							|| !Mathf.Approximately(prevTransformation.m23, matrix.m23) 
							|| !Mathf.Approximately(prevTransformation.m33, matrix.m33)) 
						{ 
							UnityEngine.Debug.LogWarning("Duplicate transformation"); 
						} 
					} 
				} 
			}
			 
			// Assembly entries in ldraw.xml only add id mappings; their part lists come from
			// ldrawassembly.xml below.
			foreach (XmlNode node in root.SelectNodes("Assembly")) 
			{ 
				if (node.Attributes["type"].Value != "from_lego") 
				{ 
					if (LDrawBrickToLEGOBrick.ContainsKey(node.Attributes["ldraw"].Value)) 
					{ 
						UnityEngine.Debug.LogWarning("Duplicate brick mapping"); 
					} 
					LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] = node.Attributes["lego"].Value; 
				} 
			}
			 
			/*************** Loading Assembly translation file ****************/ 
			var assemblyTranslationXML = File.ReadAllText(StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + "/data/ldrawassembly.xml"); 
			 
			// The second table, read from the same data folder of the application directory.
			var xmlDocAssembly = new System.Xml.XmlDocument(); 
			xmlDocAssembly.LoadXml(assemblyTranslationXML); 
			 
			var rootAssembly = xmlDocAssembly.DocumentElement; 
			 
			LDrawAssembly = new Dictionary<string, List<AssemblyPart>>(); 
			// Each Assembly element becomes a list of sub-parts with their own transforms and
			// colour codes; Dictionary.Add throws if the same ldraw name appears twice.
			foreach (XmlNode nodeAssembly in rootAssembly.SelectNodes("Assembly")) 
			{ 
				List<AssemblyPart> parts = new List<AssemblyPart>();
				foreach (XmlNode node in nodeAssembly.SelectNodes("Part")) 
				{ 
					// Same transform encoding as the Transformation entries, expressed in the
					// assembly's own space.
					Matrix4x4 matrix = Matrix4x4.TRS(new Vector3( 
						float.Parse(node.Attributes["tx"].Value, System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(node.Attributes["ty"].Value, System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(node.Attributes["tz"].Value, System.Globalization.CultureInfo.InvariantCulture)), 
						Quaternion.AngleAxis(float.Parse(node.Attributes["angle"].Value, System.Globalization.CultureInfo.InvariantCulture) * Mathf.Rad2Deg, 
							new Vector3(
								float.Parse(node.Attributes["ax"].Value, System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(node.Attributes["ay"].Value, System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(node.Attributes["az"].Value, System.Globalization.CultureInfo.InvariantCulture))), 
						Vector3.one); 
				 
					AssemblyPart part = new AssemblyPart() 
					{ 
						transformation = matrix, 
						ldrawID = node.Attributes["ldraw"].Value, 
						ldrawMaterialID = node.Attributes["ldrawMaterial"].Value 
					}; 
					parts.Add(part); 
				} 
				LDrawAssembly.Add(nodeAssembly.Attributes["ldraw"].Value, parts); 
			} 
			 
			// Decoration entries are read last, so for a shared id the Transformation entry's
			// transform is kept while the Decoration entry's id mapping wins.
			LDrawBrickToLEGODecorationBrick = new Dictionary<string, KeyValuePair<string, string>>(); 
			foreach (XmlNode node in root.SelectNodes("Decoration")) 
			{ 
				if (node.Attributes["type"].Value != "from_lego") 
				{ 
					LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] = node.Attributes["lego"].Value; 
					 
					Matrix4x4 matrix = Matrix4x4.TRS(new Vector3( 
						float.Parse(node.Attributes["tx"].Value, System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(node.Attributes["ty"].Value, System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(node.Attributes["tz"].Value, System.Globalization.CultureInfo.InvariantCulture)), 
						Quaternion.AngleAxis(float.Parse(node.Attributes["angle"].Value, System.Globalization.CultureInfo.InvariantCulture) * Mathf.Rad2Deg, 
							new Vector3(
								float.Parse(node.Attributes["ax"].Value, System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(node.Attributes["ay"].Value, System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(node.Attributes["az"].Value, System.Globalization.CultureInfo.InvariantCulture))), 
						Vector3.one); 
					if (!LDrawBrickToTransformation.ContainsKey(node.Attributes["ldraw"].Value)) 
					{ 
						LDrawBrickToTransformation.Add(node.Attributes["ldraw"].Value, matrix); 
						if (LDrawBrickToLEGOBrick.ContainsKey(node.Attributes["ldraw"].Value) 
							&& !LDrawBrickToTransformation.ContainsKey(LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] + ".dat")) 
						{ 
							LDrawBrickToTransformation.Add(LDrawBrickToLEGOBrick[node.Attributes["ldraw"].Value] + ".dat", matrix); 
						} 
					} 
					else 
					{ 
						var prevTransformation = LDrawBrickToTransformation[node.Attributes["ldraw"].Value]; 
						if (!Mathf.Approximately(prevTransformation.m00, matrix.m00) 
							|| !Mathf.Approximately(prevTransformation.m10, matrix.m10) 
							|| !Mathf.Approximately(prevTransformation.m20, matrix.m20) 
							|| !Mathf.Approximately(prevTransformation.m30, matrix.m30) 
							|| !Mathf.Approximately(prevTransformation.m01, matrix.m01) 
							|| !Mathf.Approximately(prevTransformation.m11, matrix.m11) 
							|| !Mathf.Approximately(prevTransformation.m21, matrix.m21) 
							|| !Mathf.Approximately(prevTransformation.m31, matrix.m31) 
							|| !Mathf.Approximately(prevTransformation.m02, matrix.m02) 
							|| !Mathf.Approximately(prevTransformation.m12, matrix.m12) 
							|| !Mathf.Approximately(prevTransformation.m22, matrix.m22) 
							|| !Mathf.Approximately(prevTransformation.m32, matrix.m32) 
							|| !Mathf.Approximately(prevTransformation.m03, matrix.m03) 
							|| !Mathf.Approximately(prevTransformation.m13, matrix.m13) 
							|| !Mathf.Approximately(prevTransformation.m23, matrix.m23) 
							|| !Mathf.Approximately(prevTransformation.m33, matrix.m33)) 
						{ 
							UnityEngine.Debug.LogWarning("Duplicate transformation"); 
						} 
					} 
					 
					if (LDrawBrickToLEGODecorationBrick.ContainsKey(node.Attributes["ldraw"].Value)) 
					{ 
						UnityEngine.Debug.LogWarning("Duplicate decoration brick mapping"); 
					} 
					// The pair keeps the design ID and the decoration string that AddPartToBrick
					// copies into the Part.
					LDrawBrickToLEGODecorationBrick[node.Attributes["ldraw"].Value] = new KeyValuePair<string, string>(node.Attributes["lego"].Value, node.Attributes["decoration"].Value); 
				} 
			} 
			 
			// Fills the brick lists, groups and camera list; the writers below only read them.
			ParseLDrawFile(ldrawfile); 
			 
			var xmlDocument = new System.Xml.XmlDocument(); 
			xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", "no"); 
			 
			// Root element; versionMajor and versionMinor match the LXFMLVersion property.
			var lxfNode = xmlDocument.CreateElement("LXFML"); 
			lxfNode.SetAttribute("versionMajor", "5"); 
			lxfNode.SetAttribute("versionMinor", "0"); 
			lxfNode.SetAttribute("name", name); 
			xmlDocument.AppendChild(lxfNode); 
			 
			var metaNode = xmlDocument.CreateElement("Meta"); 
			lxfNode.AppendChild(metaNode); 
			var node1 = xmlDocument.CreateElement("Application"); 
			node1.SetAttribute("name", "LDraw Converter"); 
			// Outside the editor, the application version string is split at underscores, with the
			// first piece used as major and the second as minor; in the editor, or without version
			// info, 1.1 is written.
			var versionInfo = LocalRepository.Instance.getVersionInfo(); 
			if (versionInfo != null && !Application.isEditor) 
            { 
				var versionString = versionInfo.version.ToString(); 
				var minorVersion = versionString.Split('_')[1]; 
				var majorVersion = versionString.Split('_')[0]; 
				node1.SetAttribute("versionMajor", majorVersion); 
				node1.SetAttribute("versionMinor", minorVersion); 
			} 
			else 
			{ 
				node1.SetAttribute("versionMajor", "1"); 
				node1.SetAttribute("versionMinor", "1"); 
			} 
			metaNode.AppendChild(node1); 
	 
			// Cameras are written first; their refIDs are list indices that the Bricks cameraRef
			// and each Step's cameraRef point to.
			var camerasNode = xmlDocument.CreateElement("Cameras"); 
			lxfNode.AppendChild(camerasNode); 
			OutputCamerasLXFML(xmlDocument, camerasNode); 
			 
			var brickNode = xmlDocument.CreateElement("Bricks"); 
			// cameraRef 0 is the viewport camera that ParseLDrawFile adds first.
			if (hasDefaultCameraForBricks) 
				brickNode.SetAttribute("cameraRef", "0"); 
			lxfNode.AppendChild(brickNode); 
			// Must run before groups and steps, because it assigns Brick.refId, which brickRefs
			// and the In elements use.
			OutputBrickLXFML(ldrawfile.SubModels[0], Matrix4x4.identity, xmlDocument, brickNode); 
	 
			var groupSystemsNode = xmlDocument.CreateElement("GroupSystems"); 
			lxfNode.AppendChild(groupSystemsNode); 
			// One hierarchical group per step, nested by submodel.
			var brickGroupNode = xmlDocument.CreateElement("BrickGroupSystem"); 
			brickGroupNode.SetAttribute("isHierarchical", "true"); 
			brickGroupNode.SetAttribute("isUnique", "true"); 
			groupSystemsNode.AppendChild(brickGroupNode); 
			OutputGroupLXFML(brickGroups, xmlDocument, brickGroupNode); 
	 
			var buildInstrNode = xmlDocument.CreateElement("BuildingInstruction"); 
			lxfNode.AppendChild(buildInstrNode); 
			var buildingStepsNode = xmlDocument.CreateElement("Steps"); 
			// A fixed -90 degree turn about Y for the whole instruction.
			buildingStepsNode.SetAttribute("rotation", string.Format("{0},{1},{2}", 0, -90, 0)); 
			buildInstrNode.AppendChild(buildingStepsNode); 
			// Starts at identity; each SubBuild recursion multiplies in the LDraw part transform.
			OutputStepLXFML(ldrawfile.SubModels[0], xmlDocument, buildingStepsNode, Matrix4x4.identity); 
			return xmlDocument; 
		} 
	    
		/// <summary>
		/// Writes one Camera per entry of cameraInfoList, converting each view into output space by
		/// flipping y and scaling by 0.04 for both the camera and its target.
		/// </summary>
		public void OutputCamerasLXFML(XmlDocument doc, XmlElement parentNode) 
		{ 
			for (int i = 0; i < cameraInfoList.Count; i++) 
			{ 
				CameraControlInfo info = cameraInfoList[i];
				var camera = doc.CreateElement("Camera"); 
				parentNode.AppendChild(camera); 
				camera.SetAttribute("refID", i.ToString()); 
 
				// bool.ToString writes True or False with a capital letter.
				camera.SetAttribute("orthographic", info.isOrthographicMode.ToString()); 
				if (info.isOrthographicMode) 
					camera.SetAttribute("orthographicSize", (info.orthographicScale * 0.04f * 1.6f).ToString(System.Globalization.CultureInfo.InvariantCulture)); 
				camera.SetAttribute("fieldOfView", "15"); 
				 
				// Only the position from GetCameraPosition is kept; the rotation is rebuilt below
				// from the converted positions.
				Quaternion rotation = info.GetRotation(0, 0, 0); 
				Vector3 originalPos = info.GetCameraPosition(rotation); 
 
				originalPos = new Vector3(originalPos.x, -originalPos.y, originalPos.z) * 0.04f; 
				Vector3 newTarget = new Vector3(info.targetPos.x, -info.targetPos.y, info.targetPos.z) * 0.04f; 
				// LookRotation of the target-to-camera direction makes the forward axis point away
				// from the target.
				rotation = Quaternion.LookRotation((originalPos - newTarget).normalized, Vector3.up);

				// Example: a camera at (0,0,250) with its target at the origin becomes (0,0,10)
				// and (0,0,0), giving a distance of 10.
				var distance = (newTarget - originalPos).magnitude;

				camera.SetAttribute("distance", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", distance)); 
 
				var transformation = Matrix4x4.TRS(originalPos, rotation, Vector3.one); 
				// 12 values in column order: the 3x3 rotation followed by the translation. Numbers
				// use the invariant culture, like the Bone output.
				var inv = System.Globalization.CultureInfo.InvariantCulture;
				camera.SetAttribute("transformation", string.Join(",", 
																	transformation.m00.ToString(inv), transformation.m10.ToString(inv), transformation.m20.ToString(inv), 
																	transformation.m01.ToString(inv), transformation.m11.ToString(inv), transformation.m21.ToString(inv), 
																	transformation.m02.ToString(inv), transformation.m12.ToString(inv), transformation.m22.ToString(inv), 
																	transformation.m03.ToString(inv), transformation.m13.ToString(inv), transformation.m23.ToString(inv))); 
			} 
		} 
		 
		/// <summary>
		/// Builds a message-to-names map with entries only for non-empty lists; the lists returned
		/// are the converter's own, which the next conversion replaces rather than clears.
		/// </summary>
		public Dictionary<string, List<string>> GetErrors() 
		{ 
			var dict = new Dictionary<string, List<string>>(); 
			if (missingAssemblies.Count > 0) 
			{ 
				dict.Add("The following assemblies could not be found. Replace with individual parts if possible in Studio, or add assemblies in ldrawassembly.xml translation file.", 
					missingAssemblies); 
			} 
			if (missingDecorations.Count > 0) 
			{ 
				dict.Add("The following bricks contained decorations, which have been removed. Add them manually after creation.", 
					missingDecorations);
			}
			if (missingStickers.Count > 0) 
			{ 
				dict.Add("The following bricks contained stickers, which have been removed. There is no support for stickers from Studio.", 
					missingStickers); 
			} 
			if (missingMaterials.Count > 0) 
			{ 
				dict.Add("The following materials could not be found. Use alternative materials if possible in Studio, or add mapping to known material in ldraw.xml translation file.", 
					missingMaterials); 
			} 
			if (legacyMaterials.Count > 0) 
			{ 
				dict.Add("The following materials were only found as legacy materials. Use alternative materials if possible in Studio.", 
					legacyMaterials); 
			}
			if (nonexistingParts.Count > 0)
			{
				dict.Add("The following parts could not be found. Use alternative parts if possible in Studio, or add mapping to known part in ldraw.xml translation file.",
					nonexistingParts);
			}
			if (changedParts.Count > 0)
			{
				dict.Add("The following parts were changed to an alternative part.",
					changedParts);
			}
			if (legacyParts.Count > 0)
			{
				dict.Add("The following parts were only found as legacy parts. Colliders and connectivity information will not be available for these parts. Use alternative parts if possible in Studio.",
					legacyParts);
			}
			if (missingParts.Count > 0)
			{
				dict.Add("The following parts have no transformation in ldraw.xml translation file. Use alternative parts if possible in Studio, or add them manually.",
					missingParts);
			}
			return dict; 
		} 
		 
		/// <summary>
		/// Parses one raw LDraw line into currentlyParsingSubModel: type-1 lines become bricks or
		/// submodel references, and 0 Name: lines start a new submodel, while other lines are
		/// ignored. A Name line must come first so that currentlyParsingSubModel is set.
		/// </summary>
		private void ParseLDrawLine(string line) 
		{ 
			if (line.Length > 0) 
			{ 
				var val = line[0]; 
				 
				/************** Subfile (part from model/parts/primitives dirs) *********/ 
				if (val == '1') 
				{ 
					// [1 Colour X Y Z a b c d e f g h i Part_ID] 
					// taking transformation [a - i] adding part ID to parts list 
					var arguments = line.Split(new char[] {' '}, System.StringSplitOptions.RemoveEmptyEntries); 
					// The values go to the Matrix4x4 constructor as columns, so a b c fill the
					// first column.
					var matrix = new Matrix4x4( 
						new Vector4( 
							float.Parse(arguments[5], System.Globalization.CultureInfo.InvariantCulture), 
							float.Parse(arguments[6], System.Globalization.CultureInfo.InvariantCulture), 
							float.Parse(arguments[7], System.Globalization.CultureInfo.InvariantCulture), 
							0), 
						new Vector4(float.Parse(arguments[8], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[9], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[10], System.Globalization.CultureInfo.InvariantCulture),
							0),
						new Vector4(float.Parse(arguments[11], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[12], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[13], System.Globalization.CultureInfo.InvariantCulture),
							0),
						new Vector4(0, 0, 0, 1)); 
					// Only the rotation quaternion is kept, with its x component negated; any
					// scale or shear in a..i is dropped when TRS rebuilds the matrix with unit
					// scale.
					var rotation = matrix.rotation; 
					rotation.x *= -1; 
					// Position is scaled by 0.04 with y and z negated, so X Y Z = 25 -50 10
					// becomes (1, 2, -0.4).
					matrix = Matrix4x4.TRS(new Vector4(float.Parse(arguments[2], System.Globalization.CultureInfo.InvariantCulture) * 0.04f,
						float.Parse(arguments[3], System.Globalization.CultureInfo.InvariantCulture) * -0.04f, float.Parse(arguments[4],
							System.Globalization.CultureInfo.InvariantCulture) * -0.04f), 
						rotation, Vector3.one); 
					 
					var materialID = arguments[1]; 
					// The colour code is mapped through ColorLibrary when known, otherwise the raw
					// code string is kept; a non-numeric code throws in int.Parse.
					var studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(int.Parse(arguments[1]));
					if (studioColor != null)
						materialID = studioColor.LDDColorCode.ToString();
					// Exactly 15 tokens with the last ending in .dat means a part; anything else
					// is a submodel reference, whose name may contain spaces.
					if (arguments.Length == 15 && arguments[14].EndsWith(".dat", System.StringComparison.InvariantCulture)) 
					{ 
						// check if subpart is actually assembly 
						Brick brick = new Brick(); 
						 
						var filename = arguments[14]; 
						var cleanFilename = filename.Substring(0, filename.Length - 4); 
						// A capturing split on c plus digits: 973c02 gives [973, c02, ''] and
						// counts as an assembly, while 3001 gives [3001].
						var assemblyParts = Regex.Split(cleanFilename, "(c[0-9]+)"); 
						 
						 
						if (assemblyParts.Length > 1) 
						{ 
							if (LDrawAssembly.ContainsKey(filename)) 
							{ 
								foreach (var assemblyPart in LDrawAssembly[filename]) 
								{ 
									AddPartToBrick(brick, assemblyPart, matrix, materialID, cleanFilename); 
								} 
							} 
							else 
							{ 
								// An unknown assembly is reported and the line is dropped without
								// adding a brick.
								missingAssemblies.Add(cleanFilename); 
								return; 
							} 
						} 
						else 
						{ 
							// With no c-suffix, assemblyParts[0] is the whole clean name.
							AddPartToBrick(brick, assemblyParts[0], matrix, materialID, cleanFilename); 
						} 
						currentlyParsingSubModel.bricks.Add(brick); 
					} 
					else 
					{ 
						// The name is the rest of the line joined with single spaces;
						// referenceNumber is 0 for the first reference to a name, 1 for the
						// second, and so on.
						var referenceString = string.Join(" ", arguments, 14, arguments.Length - 14); 
						if (!subModelReferenceCount.ContainsKey(referenceString)) 
							subModelReferenceCount[referenceString] = 0; 
						int referenceNumber = subModelReferenceCount[referenceString]++; 
						SubModelReference reference = new SubModelReference(); 
						reference.name = referenceString; 
						reference.referenceNumber = referenceNumber; 
						reference.transformation = matrix; 
						currentlyParsingSubModel.subModelReferences.Add(reference); 
					} 
				} 
				/************** First line of subModel (stored in LDrawFile.subModels) ***********/ 
				else if (line.StartsWith("0 Name:", System.StringComparison.InvariantCulture)) 
				{ 
					// The text after the 7-character prefix, trimmed.
					var subModelName = line.Substring(7).Trim(); 
					// The first Name line always becomes the main model under a fresh GUID name,
					// whatever name it carried.
					if (currentlyParsingSubModel == null) 
					{ 
						subModelName = "Main model " + System.Guid.NewGuid().ToString();
						mainModelName = subModelName; 
					} 
					 
					// A repeated name logs a warning and leaves the previous current submodel in
					// place, so the following lines join that model.
					var subModel1 = subModels.Find(x => x.name == subModelName); 
					if (subModel1 == null) 
					{ 
						currentlyParsingSubModel = new SubModel(); 
						currentlyParsingSubModel.name = subModelName; 
						subModels.Add(currentlyParsingSubModel); 
					} 
					else 
					{ 
						UnityEngine.Debug.LogWarning("Multiple submodels with the same name"); 
					} 
				} 
			} 
		} 
		 
		/// <summary>
		/// Recursive parse of one model. For each step it stores a brick list under (step,
		/// accessPath), links a group into the hierarchy, copies the step's camera if there is one,
		/// and turns each sub-part into a brick; submodel references recurse with the access path
		/// extended by the referencing part. parentCombinedTransform is the product of raw LDraw
		/// part transforms down to this model and is used only for camera targets.
		/// </summary>
		private void ParseLDrawModel(LDrawModel model, Matrix4x4 parentCombinedTransform, 
										List<LDrawPart> accessPath, Group parentGroup = null) 
		{ 
			foreach (var step in model.Steps) 
			{ 
				// The same key must be rebuilt identically in OutputBrickLXFML and
				// OutputStepLXFML; Add throws if one step and path pair is seen twice.
				var serialized = new Ins_SerializedLDrawStep(step, accessPath, false);
				var bricks = new List<Brick>();
				serializedStepToBricksDic.Add(serialized, bricks);
				
				// The group shares the bricks list object, so bricks added below appear both in
				// the step map and in the group.
				Group currentGroup = new Group() { refId = currentGroupRefId++, bricks = bricks }; 
				if (parentGroup != null) 
				{ 
					parentGroup.subGroups.Add(currentGroup); 
				} 
				else 
				{ 
					brickGroups.Add(currentGroup); 
				} 
				 
				var ldrawStepData = Ins_StepItemDataManager.Instance.GetStepItemData(serialized);
				// A new CameraControlInfo is built from the step's camera before editing; it is
				// forced orthographic, and its target is shifted by the step's offset and moved
				// into the parent space.
				var cameraControlInfo = ldrawStepData.GetUsedCameraControlInfo();
				if (cameraControlInfo != null) 
				{ 
					var cameraInfo = new CameraControlInfo(cameraControlInfo);
					cameraInfo.isOrthographicMode = true; 
					cameraInfo.targetPos += ldrawStepData.TargetPosOffset; 
					cameraInfo.targetPos = parentCombinedTransform.MultiplyPoint3x4(cameraInfo.targetPos); 
					// Example: orthographicScale 5, a target magnitude of 10 and a bounds max
					// magnitude of 20 give zoomDistance 5 x 2 + 10 + 20 = 40.
					cameraInfo.zoomDistance = cameraInfo.orthographicScale * 2f + cameraInfo.targetPos.magnitude + model.Bounds.max.magnitude;
					cameraInfoList.Add(cameraInfo); 
					serializedStepToFlattenCameraInfo.Add(serialized, cameraInfo); 
				} 
				
				foreach (var part in step.SubParts) 
				{ 
					// The part is written back to a line and split on single spaces, so this path
					// expects exactly one space between fields, unlike ParseLDrawLine.
					var partLine = part.write(false); 
					var arguments = partLine.Split(' '); 
					var matrix = new Matrix4x4( 
						new Vector4(float.Parse(arguments[5], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[6], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[7], System.Globalization.CultureInfo.InvariantCulture),
							0), 
						new Vector4(float.Parse(arguments[8], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[9], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[10], System.Globalization.CultureInfo.InvariantCulture),
							0),
						new Vector4(float.Parse(arguments[11], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[12], System.Globalization.CultureInfo.InvariantCulture),
							float.Parse(arguments[13], System.Globalization.CultureInfo.InvariantCulture),
							0),
						new Vector4(0, 0, 0, 1)); 
					var rotation = matrix.rotation; 
					rotation.x *= -1; 
					// Same conversion as in ParseLDrawLine (negated x in the rotation, 0.04 scale
					// with y and z negated); the w of 1 is dropped by the implicit conversion from
					// Vector4 to Vector3.
					matrix = Matrix4x4.TRS( 
						new Vector4(float.Parse(arguments[2], System.Globalization.CultureInfo.InvariantCulture) * 0.04f,
							float.Parse(arguments[3], System.Globalization.CultureInfo.InvariantCulture) * -0.04f,
							float.Parse(arguments[4], System.Globalization.CultureInfo.InvariantCulture) * -0.04f, 
							1), 
						rotation, Vector3.one); 
					 
					var materialID = arguments[1]; 
					var studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(int.Parse(arguments[1]));
					if (studioColor != null)
						materialID = studioColor.LDDColorCode.ToString();
					// Non-submodel parts become a brick directly; designID comes from the mapping
					// by full file name and falls back to the name without its extension.
					if (!part.Model.isSubModel) 
					{ 
						// create brick 
						Brick brick = new Brick(); 
						var filename = part.PartName; 
						var cleanFilename = filename.Substring(0, filename.Length - 4); 
						var assemblyParts = Regex.Split(cleanFilename, "(c[0-9]+)"); 
						if (assemblyParts.Length > 1) 
						{ 
							// A known assembly without an id mapping still gets its parts, but it
							// is reported and keeps the clean name as designID.
							if (LDrawAssembly.ContainsKey(filename)) 
							{ 
								if (!LDrawBrickToLEGOBrick.TryGetValue(filename, out brick.designID)) 
								{ 
									brick.designID = cleanFilename; 
									missingAssemblies.Add(cleanFilename); 
								} 
								foreach (var assemblyPart in LDrawAssembly[filename]) 
								{ 
									AddPartToBrick(brick, assemblyPart, matrix, materialID, cleanFilename); 
								} 
							} 
							else 
							{ 
								// An unknown assembly is reported, and the brick is still added
								// with no parts and no designID.
								missingAssemblies.Add(cleanFilename); 
							} 
						} 
						else 
						{ 
							if (!LDrawBrickToLEGOBrick.TryGetValue(filename, out brick.designID)) 
							{ 
								brick.designID = cleanFilename; 
							} 
							AddPartToBrick(brick, assemblyParts[0], matrix, materialID, cleanFilename); 
						} 
						brick.ldrawPart = part; 
						bricks.Add(brick); 
					} 
					else 
					{
						// Modified assembly submodels are flattened into one brick instead of
						// recursing.
						var flattenedModel = false;
						if (part.Model.IsAssembly && part.Model.IsModifiedAssemblyBrick)
						{ 
							// flattened model 
							var brick = new Brick(); 
							
							string originalFilename = part.Model.OriginalFilename;
							string cleanFilename = originalFilename.Substring(0, originalFilename.Length - 4);
						 
							if (LDrawAssembly.ContainsKey(originalFilename)) 
							{ 
								if (LDrawBrickToLEGOBrick.ContainsKey(originalFilename))
								{
									brick.designID = LDrawBrickToLEGOBrick[originalFilename]; 
								}
								else
								{
									brick.designID = cleanFilename;
									missingAssemblies.Add(cleanFilename);
								}
								
								// The assembly's corrective transform is applied once to the
								// placement; each inner part then adds its own transform and
								// colour in AddPartToBrick.
								if (LDrawBrickToTransformation.ContainsKey(originalFilename)) 
									matrix = matrix * LDrawBrickToTransformation[originalFilename]; 
								foreach (var step2 in part.Model.Steps) 
								{ 
									foreach (var part2 in step2.SubParts) 
									{ 
										AddPartToBrick(brick, part2, matrix, materialID, cleanFilename); 
									} 
								} 
							} 
							else 
							{ 
								brick.designID = cleanFilename;
								missingAssemblies.Add(cleanFilename);
							} 
							brick.ldrawPart = part; 
							bricks.Add(brick); 
							flattenedModel = true;
						}
						if (!flattenedModel)
						{
							// regular submodel 
							Brick brick = new Brick();
							brick.ldrawPart = part;
							brick.subModelPartTransform = matrix;
							bricks.Add(brick);
							
							// A new list per branch, so sibling submodels neither share nor extend
							// each other's path.
							var subAccessPath = new List<LDrawPart>();
							if (accessPath != null)
								subAccessPath.AddRange(accessPath);
							subAccessPath.Add(part); 
							ParseLDrawModel(part.Model, parentCombinedTransform * part.TransformMatrix, subAccessPath, currentGroup); 
						} 
					} 
				} 
			} 
		} 
		 
		/// <summary>
		/// Adds the viewport camera first so that it lands at index 0, matching cameraRef 0 on
		/// Bricks, then parses the main model with identity and a null path.
		/// </summary>
		private void ParseLDrawFile(LDrawFile ldrawFile) 
		{ 
			hasDefaultCameraForBricks = false; 
			if (ViewportsManager.Instance.CurrentViewport != null) 
			{ 
				var cameraInfo = new CameraControlInfo(); 
				ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraInfo);
                cameraInfoList.Add(cameraInfo); 
				hasDefaultCameraForBricks = true; 
			} 
			ParseLDrawModel(ldrawFile.SubModels[0], Matrix4x4.identity, null); 
		} 
		 
		/// <summary>
		/// Assembly sub-part: its colour overrides the inherited material unless the code is 16,
		/// and its offset is applied inside the placement (transformation * part.transformation).
		/// The file name must end in a four-character extension.
		/// </summary>
		private void AddPartToBrick(Brick brick, AssemblyPart part, Matrix4x4 transformation, string materialID, string fullName) 
		{ 
			var filename = part.ldrawID; 
			var cleanFilename = filename.Substring(0, filename.Length - 4); 
			 
			if (part.ldrawMaterialID != "16") 
			{ 
				// A known code maps to ColorLibrary's colour, while an unknown one stays the raw
				// number; int.Parse throws on non-numeric text.
				int tmpLDrawColorCode = int.Parse(part.ldrawMaterialID); 
				if (ColorLibrary.Instance.GetStudioColorForLDrawCode(tmpLDrawColorCode) != null)
				{
					materialID = ColorLibrary.Instance.GetStudioColorForLDrawCode(tmpLDrawColorCode).LDDColorCode.ToString();
				}
				else
				{
					materialID = tmpLDrawColorCode.ToString();
				}
			} 
			AddPartToBrick(brick, cleanFilename, transformation * part.transformation, materialID, fullName); 
		} 
		
		/// <summary>
		/// Same as the assembly overload, for a part of a flattened assembly model, using its
		/// ColorCode and TransformMatrix.
		/// </summary>
		private void AddPartToBrick(Brick brick, LDrawPart part, Matrix4x4 transformation, string materialID, string fullName) 
		{ 
			var cleanFilename = part.PartName.Substring(0, part.PartName.Length - 4); 
			 
			if (part.ColorCode != 16) 
			{ 
				var colorCode = part.ColorCode;
                if (ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode) != null)
                {
					materialID = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).LDDColorCode.ToString();
                }
                else
                {
					materialID = colorCode.ToString();
                }
			} 
			AddPartToBrick(brick, cleanFilename, transformation * part.TransformMatrix, materialID, fullName); 
		} 
		
		/// <summary>
		/// Resolves one LDraw id without extension to a design ID and decoration, records any
		/// report entries under fullName, and appends a Part with the final transform. Decoration
		/// mappings win; otherwise decoration and sticker suffixes are stripped and the base id is
		/// looked up in the id map.
		/// </summary>
		private void AddPartToBrick(Brick brick, string ldrawID, Matrix4x4 transformation, string materialID, string fullName) 
		{ 
			string decoration = ""; 
			string designId = "";
			if (!LDrawBrickToLEGODecorationBrick.ContainsKey(ldrawID + ".dat")) 
			{ 
				legacyMaterials.Add(string.Format("{0} => {1}", ldrawID, materialID));
				// Example: 3001pb01 splits into [3001, pb01, ''], which reports a missing
				// decoration and continues with 3001.
				var decorationParts = Regex.Split(ldrawID, "(p[a-z]*[0-9]*)"); 
				if (decorationParts.Length > 1)
				{
					missingDecorations.Add(fullName);
				}
				// Then d plus digits: 3001d05 gives [3001, d05, ''].
				var stickerParts = Regex.Split(decorationParts[0], "(d[0-9]+)");
				if (stickerParts.Length > 1)
				{
					missingStickers.Add(fullName);
				}
				designId = stickerParts[0];// remove suffix
				ldrawID = designId + ".dat";

				// A mapped base id is listed as a legacy part together with its mapping; an
				// unmapped one keeps the base id as designId and is listed as missing.
				if (LDrawBrickToLEGOBrick.ContainsKey(ldrawID))
                {
					designId = LDrawBrickToLEGOBrick[ldrawID];
					legacyParts.Add($"{fullName} => {designId}");
				}
				else
                {
					missingParts.Add(fullName);
                }
			} 
			else 
			{ 
				ldrawID = ldrawID + ".dat"; 
				var pair = LDrawBrickToLEGODecorationBrick[ldrawID]; 
				designId = pair.Key; 
				decoration = pair.Value; 
			}

			// Checked after mapping, so the name looked up is the final designId.
			if (!IsExistLegoPart(designId))
            {
				nonexistingParts.Add(fullName);
            }

			// Right-multiplied, so the corrective transform acts in the part's own space before
			// the placement.
			if (LDrawBrickToTransformation.ContainsKey(ldrawID)) 
				transformation = transformation * LDrawBrickToTransformation[ldrawID]; 
			 
			Part brickPart = new Part() 
			{ 
				transformation = transformation, 
				designID = designId, 
				decoration = decoration, 
				materialID = materialID, 
			}; 
			brick.parts.Add(brickPart); 
		} 
		
		/// <summary>
		/// Writes Brick and Part elements for one model's steps in step order, recursing into
		/// user-level submodels with the combined placement. It assigns brick and part refIDs from
		/// the running counters, so it must run once per conversion, before groups and steps.
		/// </summary>
		private void OutputBrickLXFML(LDrawModel subModel, 
										Matrix4x4 currentTransformation, 
										XmlDocument doc, 
										XmlElement bricks,
										List<LDrawPart> accessPath = null) 
		{ 
			foreach (var step in subModel.Steps) 
			{ 
				// The key is rebuilt from the same step and access path as in ParseLDrawModel; the
				// lookup succeeds only if such keys compare equal.
				var serializedStep = new Ins_SerializedLDrawStep(step, accessPath, false); 
				
				List<Brick> bricks1 = null; 
				if (!serializedStepToBricksDic.TryGetValue(serializedStep, out bricks1)) 
				{ 
					Debug.Log(subModel.ModelName + ", " + subModel.Steps.IndexOf(step)); 
				} 
				 
				foreach (var brick in bricks1) 
				{ 
					// A submodel placeholder writes no Brick element, only its contents, placed by
					// CombineMatrix of the current and stored placements.
					if (brick.ldrawPart.Model.IsUserLevelSubModel) 
					{ 
						// create collection and push to submodel stack 
						var subAccessPath = new List<LDrawPart>(); 
						if (accessPath != null) 
							subAccessPath.AddRange(accessPath); 
						subAccessPath.Add(brick.ldrawPart); 
						OutputBrickLXFML(brick.ldrawPart.Model, 
							currentTransformation.CombineMatrix(brick.subModelPartTransform),
							doc,
							bricks,
							subAccessPath); 
					} 
					else 
					{ 
						var newBrickNode = doc.CreateElement("Brick"); 
						newBrickNode.SetAttribute("refID", currentBrickRefId.ToString()); 
						newBrickNode.SetAttribute("designID", brick.designID); 
						if (string.IsNullOrEmpty(brick.designID))
                        {
							Debug.Log(brick.ldrawPart.PartName + "(" + brick.ldrawPart.Model.OriginalFilename + "): " + LDrawBrickToLEGOBrick.ContainsKey(brick.ldrawPart.PartName));
						}

						// Items flagged IsBLItem get itemNos when PartIdInfoManager has an element
						// for that item and colour.
						if (brick.ldrawPart.Model.IsBLItem) 
						{ 
							var elementInfo = 
								PartIdInfoManager.Instance.getElementInfo(brick.ldrawPart.Model.PartInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(brick.ldrawPart.ColorCode)); 
							if (elementInfo != null)
							{
								newBrickNode.SetAttribute("itemNos", elementInfo.elementId); 
							}
						}
						bricks.AppendChild(newBrickNode); 
						// The refId set here is what groups and step In elements read later.
						brick.refId = currentBrickRefId++; 
						foreach (var part in brick.parts) 
						{ 
							// The enclosing submodel placements times the part's own transform.
							var transformation = currentTransformation * part.transformation; 
							var newPartNode = doc.CreateElement("Part"); 
							newPartNode.SetAttribute("refID", currentPartRefId.ToString()); 
							part.refId = currentPartRefId; 
							newPartNode.SetAttribute("designID", part.designID); 
							newPartNode.SetAttribute("partType", "rigid"); 
							// The material list is the id plus a trailing 0, so 21 becomes 21,0.
							newPartNode.SetAttribute("materials", part.materialID + ",0"); 
							if (!string.IsNullOrEmpty(part.decoration)) 
							{ 
								newPartNode.SetAttribute("decoration", part.decoration); 
							} 
							newBrickNode.AppendChild(newPartNode); 
							 
							var newBoneNode = doc.CreateElement("Bone");
							// The Bone shares the Part's refID; its 12 values use the same column
							// order as the camera transformation.
							newBoneNode.SetAttribute("refID", currentPartRefId.ToString());
							newBoneNode.SetAttribute("transformation", transformation.m00.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + 
								transformation.m10.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + transformation.m20.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + 
								transformation.m01.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + transformation.m11.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
								transformation.m21.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + transformation.m02.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
								transformation.m12.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + transformation.m22.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
								transformation.m03.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + transformation.m13.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + 
								transformation.m23.ToString(System.Globalization.CultureInfo.InvariantCulture));
							newPartNode.AppendChild(newBoneNode); 
							 
							currentPartRefId++; 
						} 
					} 
				} 
			} 
		} 
		 
		/// <summary>
		/// Writes groups recursively, mirroring the step hierarchy built during parsing; each group
		/// lists the refIDs of its step's bricks, with a fixed identity transformation and a zero
		/// pivot.
		/// </summary>
		private void OutputGroupLXFML(List<Group> brickGroups, XmlDocument doc, XmlElement parentGroup) 
		{ 
			foreach (var group in brickGroups) 
			{ 
				var refIds = new List<string>(); 
				for (int i = 0; i < group.bricks.Count; i++)
					if (!group.bricks[i].ldrawPart.Model.isSubModel)
						refIds.Add(group.bricks[i].refId.ToString());
 
				var groupNode = doc.CreateElement("Group"); 
				groupNode.SetAttribute("refID", group.refId.ToString()); 
				groupNode.SetAttribute("transformation", "1,0,0,0,1,0,0,0,1,0,0,0"); 
				groupNode.SetAttribute("pivot", "0,0,0"); 
				var brickString = string.Join(",", refIds.ToArray()); 
				groupNode.SetAttribute("brickRefs", brickString); 
				parentGroup.AppendChild(groupNode); 
				 
				if (group.subGroups.Count > 0) 
				{ 
					OutputGroupLXFML(group.subGroups, doc, groupNode); 
				} 
			} 
		} 
		 
		/// <summary>
		/// Writes one Step per model step, numbered by a running counter in depth-first order.
		/// User-level submodel placeholders become SubBuild elements holding their own steps, and
		/// other bricks become In references. parentCombiledMatrix is the product of raw LDraw
		/// transforms and is used to express the camera rotation relative to the submodel.
		/// </summary>
		private void OutputStepLXFML(LDrawModel subModel, 
										XmlDocument doc, 
										XmlElement parentNode, 
										Matrix4x4 parentCombiledMatrix,
										List<LDrawPart> accessPath = null) 
		{ 
			foreach (var step in subModel.Steps) 
			{ 
				var serializedStep = new Ins_SerializedLDrawStep(step, accessPath, false); 
				CameraControlInfo ldrawCameraInfo;
				serializedStepToFlattenCameraInfo.TryGetValue(serializedStep, out ldrawCameraInfo);
				
				var stepNode = doc.CreateElement("Step"); 
				if (!string.IsNullOrEmpty(step.Desc)) 
				{ 
					stepNode.SetAttribute("name", step.Desc); 
				} 
				stepNode.SetAttribute("refID", currentStepRefId.ToString()); 
				if (ldrawCameraInfo != null) 
				{ 
					// The camera rotation goes from radians to degrees and is combined with the
					// inverse of the parent's rotation; the x and z Euler angles are written
					// negated.
					var rotation = Quaternion.Euler(Mathf.Rad2Deg * ldrawCameraInfo.rotationForModel_x, 
													Mathf.Rad2Deg * ldrawCameraInfo.rotationForModel_y, 
													Mathf.Rad2Deg * ldrawCameraInfo.rotationForModel_z) *
												parentCombiledMatrix.inverse.rotation; 
					var euler = rotation.eulerAngles; 
					// IndexOf finds the same object stored in ParseLDrawModel, which gives its
					// Camera refID.
					stepNode.SetAttribute("cameraRef", cameraInfoList.IndexOf(ldrawCameraInfo).ToString()); 
					stepNode.SetAttribute("rotation", string.Format("{0},{1},{2}", -euler.x, euler.y, -euler.z)); 
					var targetPos = ldrawCameraInfo.targetPos; 
					// The target is already in parent space from parsing; here y is flipped and
					// everything is scaled by 0.04.
					stepNode.SetAttribute("pivot", string.Format("{0},{1},{2}", targetPos.x * 0.04f, -targetPos.y * 0.04f, targetPos.z * 0.04f)); 
				} 
				else 
				{ 
					stepNode.SetAttribute("cameraType", "standard"); 
				} 
				parentNode.AppendChild(stepNode); 
				currentStepRefId++; 
				 
				// The same bricks list the output pass walked, so each brick refId read below was
				// assigned there.
				foreach (var brick in serializedStepToBricksDic[serializedStep]) 
				{ 
					if (brick.ldrawPart.Model.IsUserLevelSubModel) 
					{ 
						var newSubBuildNode = doc.CreateElement("SubBuild"); 
						newSubBuildNode.SetAttribute("refID", currentSubBuildRefId.ToString()); 
						stepNode.AppendChild(newSubBuildNode); 
                        currentSubBuildRefId++; 
						var subAccessPath = new List<LDrawPart>(); 
						if (accessPath != null) 
							subAccessPath.AddRange(accessPath); 
						subAccessPath.Add(brick.ldrawPart); 
						OutputStepLXFML(brick.ldrawPart.Model, 
							doc,
							newSubBuildNode,
							parentCombiledMatrix * brick.ldrawPart.TransformMatrix,
							subAccessPath); 
					} 
					else 
					{ 
						var newInNode = doc.CreateElement("In"); 
						newInNode.SetAttribute("brickRef", brick.refId.ToString()); 
						stepNode.AppendChild(newInNode); 
					} 
				} 
			} 
		} 
	
		/// <summary>
		/// Returns the five report lists of the most recent conversion as PartInfo lists; call it
		/// only after ConvertLDrawToLXFML.
		/// </summary>
		public void GetMissingPartsInfoFromLastConversion(
			out List<PartInfo> nonExistingPartInfoList,
			out List<PartInfo> missingPartInfoList,
			out List<PartInfo> missingAssemblyInfoList,
			out List<PartInfo> missingDecorationsInfoList,
			out List<PartInfo> missingStickersInfoList)
		{
			nonExistingPartInfoList = NonExistingPartInfoList;
			missingPartInfoList = MissingPartInfoList;
			missingAssemblyInfoList = MissingAssemblyInfoList;
			missingDecorationsInfoList = MissingDecorationsInfoList;
			missingStickersInfoList = MissingStickersInfoList;
		}
	}
}
