/*
 * Wraps the StandaloneFileBrowser native dialogs for opening models, importing files, saving,
 * exporting and picking folders, and hands each chosen path to a delegate from the caller. Each
 * dialog here shows the injected overlay shadow panel before it opens and hides it in the dialog's
 * callback. Each one also raises FileBrowserOpened before the dialog opens and FileBrowserClosed
 * as the last step of its callback, so listeners can pause around it. The public helpers mostly
 * build an extension filter list, usually one specific type plus All Files, and forward to
 * _OpenModel, OpenFile, SaveFile or SaveFileCallback. Export defaults come from the path of the
 * file held by the injected loaded-file service.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Script.Services;
using SFB;
using UnityEngine;
using Zenject;
using static SFB.ExtensionFilter;

/// <summary>
/// File system wrapper.
/// </summary>
public class FileBrowserHelper : MonoBehaviour {
	/// <summary>
	/// Start sets this field and OnDestroy sets it back to null. It is therefore null before the
	/// component starts and after it is destroyed.
	/// </summary>
	public static FileBrowserHelper Current;
	
	// Dialog Open/Close events
	public static event Action FileBrowserOpened;
	/// <summary>
	/// FileBrowserClosed is raised after the caller's callback has run, not before it.
	/// </summary>
	public static event Action FileBrowserClosed;
	/// <summary>
	/// LazyInject waits to resolve these services until .Value is first read, so they need not
	/// exist yet when this component is injected.
	/// </summary>
	[Inject] private LazyInject<ILoadedFileService> _loadedFileService;
	[Inject] private LazyInject<OverlayShadowPanelRoot> _shadowPanelRoot;
	
	/// <summary>
	/// Shared by the OpenModel variants. formats fills the first filter and the dialog allows only
	/// one file. A non-empty first path is passed to openModelByPath before callback runs; a null,
	/// empty or zero-length result runs cancelCallback instead.
	/// </summary>
	private void _OpenModel(string[] formats, Action callback = null, Action cancelCallback = null) {
		_shadowPanelRoot.Value.Show(10000);

		var filters = new[] {
			new ExtensionFilter("Model Files", formats),
			new ExtensionFilter("All Files", "*"),
		};
		FileBrowserOpened?.Invoke();
		// Multiselect disabled. We only accept single selection
		StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", filters, false, paths => {
			_shadowPanelRoot.Value.Hide();
			// Clears Unity's input state after the native dialog, so keys or buttons held while it
			// was open are not read as still pressed.
			Input.ResetInputAxes();
			GameWorld.OnApplicationFocus_static(true);
			if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
				// Lets open the project
				BelleMexWrapper.Instance.openModelByPath(paths[0]);
				callback?.Invoke();
			} else {
				cancelCallback?.Invoke();
			}
			FileBrowserClosed?.Invoke();
		});
	}
	
	/// <summary>
	/// Offers all six model extensions. The narrower variants below differ only in the list they
	/// pass.
	/// </summary>
	public void OpenModel(Action callback = null, Action cancelCallback = null) {
		_OpenModel(new[] { "io", "mo", "ldr", "mpd", "lxf", "lxfml" }, callback, cancelCallback);
	}

	public void OpenModelIO(Action callback = null, Action cancelCallback = null) {
		_OpenModel(new[] { "io", "mo" }, callback, cancelCallback);
	}

	public void OpenModelLDD(Action callback = null, Action cancelCallback = null) {
		_OpenModel(new[] { "lxf", "lxfml" }, callback, cancelCallback);
	}
	
	public void OpenModelLDraw(Action callback = null, Action cancelCallback = null) {
		_OpenModel(new[] { "ldr", "mpd" }, callback, cancelCallback);
	}
	
	// Save file methods
	public void SaveModel() {
		// The default callback saves the current model to the chosen path. Since cancelCallback is
		// null, a cancel only raises the close event.
		SaveModel(
		 (filePath) => {
			 BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);
		 }
		, null);
	}
	
	/// <summary>
	/// Suggests a copy next to the loaded file. For a loaded path /models/car.io, the dialog starts
	/// in /models with the name car_Copy. With no loaded path, both values are passed as null.
	/// </summary>
	public void SaveModel(StringDelegator callback, Action cancelCallback = null) {
		string filename = null;
		string directoryPath = null;
		var path = _loadedFileService.Value.LoadedFile.FilePath;
		
		if (path != null) {
			filename = Path.GetFileNameWithoutExtension(path) + "_Copy";
			directoryPath = Path.GetDirectoryName(path);
		}
		
		_shadowPanelRoot.Value.Show(10000);
		FileBrowserOpened?.Invoke();
		// Only the io extension is offered. A null or empty result counts as a cancel.
		StandaloneFileBrowser.SaveFilePanelAsync("Save File", directoryPath, filename, "io", paths => {
			_shadowPanelRoot.Value.Hide();
			Input.ResetInputAxes();
			GameWorld.OnApplicationFocus_static(true);
			if (!string.IsNullOrEmpty(paths)) {
				callback?.Invoke(paths);
			} else {
				cancelCallback?.Invoke();
			}
			FileBrowserClosed?.Invoke();
		});
	}
	
	/// <summary>
	/// Only the first path reaches the callback, since multiselect is off. Cancelling runs no
	/// callback; it only raises the close event.
	/// </summary>
	public void OpenFile(StringDelegator callback, params ExtensionFilter[] extensionFilters) {
		_shadowPanelRoot.Value.Show(10000);
		FileBrowserOpened?.Invoke();
		StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensionFilters, false, paths => {
			_shadowPanelRoot.Value.Hide();
			Input.ResetInputAxes();
			GameWorld.OnApplicationFocus_static(true);
			if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
				callback?.Invoke(paths[0]);
			}
			FileBrowserClosed?.Invoke();
		});
	}
	
	/// <summary>
	/// The Import methods only build a filter list and return the raw path. OpenModel, by contrast,
	/// opens the model itself.
	/// </summary>
	public void ImportModel(StringDelegator callback) {
		ExtensionFilter[] filters = new[] {
			new ExtensionFilter("Model Files", new[] { "io", "mo", "ldr", "mpd", "lxf", "lxfml" }),
			new ExtensionFilter("All Files", "*"),
		};
		OpenFile(callback, filters);
	}
	
	public void ImportModelLDD(StringDelegator callback) {
		ExtensionFilter[] filters = new[] {
			new ExtensionFilter("Model Files", new[] { "lxf", "lxfml" }),
			new ExtensionFilter("All Files", "*"),
		};
		OpenFile(callback, filters);
	}
	
	public void ImportModelLDraw(StringDelegator callback) {
		ExtensionFilter[] filters = new[] {
			new ExtensionFilter("Model Files", new[] { "ldr", "mpd" }),
			new ExtensionFilter("All Files", "*"),
		};
		OpenFile(callback, filters);
	}

	public void ImportImage(StringDelegator callback) {
		ExtensionFilter[] filters = new[] {
			new ExtensionFilter("Image Files", new[] { "png", "jpg", "jpeg", "bmp" }),
			new ExtensionFilter("All Files", "*"),
		};

		OpenFile(callback, filters);
	}

	/// <summary>
	/// The callback runs only with a non-empty path, so the caller never sees a cancel. The title
	/// is always Save File.
	/// </summary>
	void SaveFile(StringDelegator callback, string startingDirectory, string defaultName, ExtensionFilter[] extensionFilters) {
		_shadowPanelRoot.Value.Show(10000);
		FileBrowserOpened?.Invoke();
		StandaloneFileBrowser.SaveFilePanelAsync("Save File", null, defaultName, extensionFilters, path => {
			_shadowPanelRoot.Value.Hide();
			Input.ResetInputAxes();
			GameWorld.OnApplicationFocus_static(true);
			if (!string.IsNullOrEmpty(path) && callback != null) {
				callback(path);
			}
			FileBrowserClosed?.Invoke();
		});
	}

	/// <summary>
	/// Unlike SaveFile, this passes whatever the dialog returns to the callback. The caller must
	/// handle a null or empty path on cancel.
	/// </summary>
	void SaveFileCallback(StringDelegator callback, string startingDirectory, string defaultName, ExtensionFilter[] extensionFilters) {
		FileBrowserOpened?.Invoke();
		_shadowPanelRoot.Value.Show(10000);
		StandaloneFileBrowser.SaveFilePanelAsync("Save File", startingDirectory, defaultName, extensionFilters, path => {
			_shadowPanelRoot.Value.Hide();
			Input.ResetInputAxes();
			GameWorld.OnApplicationFocus_static(true);
			callback?.Invoke(path);
			FileBrowserClosed?.Invoke();
		});
	}

	/// <summary>
	/// Both outputs are null when no file path is loaded. For /models/car.io, directoryPath becomes
	/// /models and filename becomes car, with no extension and no _Copy suffix.
	/// </summary>
	private void ExtractDirectoryAndFileNameOfLoadedFile(out string directoryPath, out string filename) {
		filename = directoryPath = null;
		
		var path = _loadedFileService.Value.LoadedFile.FilePath;
		
		if (path != null) {
			filename = Path.GetFileNameWithoutExtension(path);
			directoryPath = Path.GetDirectoryName(path);
		}
	}

	/// <summary>
	/// This and the other ExportAs methods, apart from ExportAsPovRay, differ only in their
	/// filters. Each seeds the save dialog from the loaded file and passes the chosen path on
	/// through SaveFile.
	/// </summary>
	public void ExportAsLDraw(StringDelegator callback) {
		{
			string filename = null;
			string directoryPath = null;
			ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
			
			var filters = new[] {
				new ExtensionFilter("Model Files", new[] { "ldr", "mpd" }),
				new ExtensionFilter("All Files", "*"),
			};
			SaveFile(callback, directoryPath, filename, filters);
		}
	}

	public void ExportAsLxf(StringDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		var filters = new[] {
			new ExtensionFilter("Model Files", new[] { "lxfml" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, directoryPath, filename, filters);
	}

	public void ExportAsMosaic(StringDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		var filters = new[] {
			new ExtensionFilter("Mosaick Files", new[] { "mo" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, directoryPath, filename, filters);
	}

	public void ExportAsCollada(StringDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		var filters = new[] {
			new ExtensionFilter("Collada File", new[] { "dae" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, directoryPath, filename, filters);
	}

	/// <summary>
	/// ext needs at least one entry, because ext[0] names the first filter: {"png","jpg"} gives
	/// "png Files". An empty array throws IndexOutOfRangeException.
	/// </summary>
	public void OpenDialog(string title, string[] ext, string buttonText, StringDelegator callback) {
		var filters = new[] {
			new ExtensionFilter(ext[0] + " Files", ext),
			new ExtensionFilter("All Files", "*"),
		};
		OpenFile(callback, filters);
	}

	//Save As dialog box
	public void SaveAsDialog(string title, string[] ext, string buttonText, string defaultName, StringDelegator callback) {
		// Uses the same filter rule as OpenDialog, with defaultName as the suggested file name.
		var filters = new[] {
			new ExtensionFilter(ext[0] + " Files", ext),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, "", defaultName, filters);
	}
	
	public void ExportAsCSV(StringDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		// CSV is listed first, then TSV, then All Files.
		var filters = new[] {
			new ExtensionFilter("CSV Files", new[] { "csv" }),
			new ExtensionFilter("TSV Files", new[] { "tsv" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, directoryPath, filename, filters);
	}

	public void ExportAsXML(StringDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		var filters = new[] {
			new ExtensionFilter("XML Files", new[] { "xml" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, directoryPath, filename, filters);
	}

	public void ExportAsTSV(StringDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		var filters = new[] {
			new ExtensionFilter("TSV Files", new[] { "tsv" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, directoryPath, filename, filters);
	}

	/// <summary>
	/// Wraps callback. After the dialog returns a non-empty path, PovExporter.CheckDirectory checks
	/// the target folder. Only then is a PovConfig built from the preferences and passed on.
	/// </summary>
	public void ExportAsPovRay(PovConfigDelegator callback) {
		string filename = null;
		string directoryPath = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out directoryPath, out filename);
		
		var filters = new[] {
			new ExtensionFilter("POV Files", new[] { "pov" }),
			new ExtensionFilter("All Files", "*"),
		};
		
		SaveFile(filePath => {
			PovExporter.PovError error = PovExporter.CheckDirectory(filePath);
			// A missing folder or a permission error shows an OkayWindow. Any other error also
			// returns, with no message and no callback.
			if (error != PovExporter.PovError.NoError) {
				if (error == PovExporter.PovError.TargetDirNotExist) {
					OkayWindow.Instantiate("The directory does not exist. Please check again.", "No such directory");
				} else if (error == PovExporter.PovError.TargetDirPermission) {
					OkayWindow.Instantiate("You don't have permission to save in this directory.", "Access Denied");
				}
				return;
			}
			
			PovrayPref povSetting = Preferences.Instance.PovrayPref;

			PovConfig conf = new PovConfig();
			
			conf.povPath = filePath;
			conf.ImageFormat = ".pov";
			
			// When custom size is on, CustomWidth and CustomHeight replace the preset ImageWidth
			// and ImageHeight.
			if (RenderPref.Instance.IsCustomSize) {
				conf.ImageWidth = RenderPref.Instance.CustomWidth;
				conf.ImageHeight = RenderPref.Instance.CustomHeight;
			} else {
				conf.ImageWidth = RenderPref.Instance.ImageWidth;
				conf.ImageHeight = RenderPref.Instance.ImageHeight;
			}
			
			conf.SetCameraSetting();

			conf.RenderQuality = povSetting.RenderQuality;
			conf.SetDetails(povSetting.IsUseLgeo, povSetting.IsStudLogo, povSetting.ShadowSoftness, povSetting.MaxTraceLevel);
			
			conf.LightPositionType = povSetting.LightPositionType;

			conf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;
			
			callback(conf);
		}, directoryPath, filename, filters);
	}

	/// <summary>
	/// Starts the dialog in the folder of path and suggests its file name with the extension kept,
	/// since GetFileName is used here. Exactly one filter matches format, and both PNG formats
	/// share the png filter.
	/// </summary>
	public void GetInputImagePath(string path, RenderPref.ImageFormatT format, StringDelegator callback) {
		string directoryPath = Path.GetDirectoryName(path);
		string filename = Path.GetFileName(path);
		ExtensionFilter[] filter;

		switch (format) {
		case RenderPref.ImageFormatT.PNG_8_BIT_RGBA:
		case RenderPref.ImageFormatT.PNG_16_BIT_RGBA:
			filter = new[] { new ExtensionFilter("PNG", "png") };
			break;
		case RenderPref.ImageFormatT.JPG:
			filter = new[] { new ExtensionFilter("JPEG", "jpg") };
			break;
		case RenderPref.ImageFormatT.BMP:
			filter = new[] { new ExtensionFilter("Bitmap", "bmp") };
			break;
		case RenderPref.ImageFormatT.GIF:
			filter = new[] { new ExtensionFilter("GIF", "gif") };
			break;
		case RenderPref.ImageFormatT.MP4:
			filter = new[] { new ExtensionFilter("MP4", "mp4") };
			break;
		case RenderPref.ImageFormatT.MOV:
			filter = new[] { new ExtensionFilter("MOV", "mov") };
			break;
		default:
			// Any unlisted format throws before the panel is shown or any event is raised.
			throw new ArgumentOutOfRangeException();
		}
		
		// On cancel, SaveFileCallback passes a null or empty path to the callback.
		SaveFileCallback(callback, directoryPath, filename, filter);
	}

	
	/// <summary>
	/// The callback always runs here: with the chosen folder, or with null when nothing was picked.
	/// The panel is hidden before the callback, and the input reset happens after it.
	/// </summary>
	public void GetInputImageFolder(string startingFolder, StringDelegator callback) {
		FileBrowserOpened?.Invoke();
		_shadowPanelRoot.Value.Show(10000);

		StandaloneFileBrowser.OpenFolderPanelAsync("Save Images", startingFolder, false, paths => {
			_shadowPanelRoot.Value.Hide();
			if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
				callback(paths[0]);
			} else {
				callback(null);
			}

			Input.ResetInputAxes();
			GameWorld.OnApplicationFocus_static(true);
			FileBrowserClosed?.Invoke();
		});
	}

	/// <summary>
	/// Folder picker for the export. A cancel runs no callback.
	/// </summary>
	public void ExportInstructionAsPng(string startingDirectory, StringDelegator callback) {
		FileBrowserOpened?.Invoke();
		_shadowPanelRoot.Value.Show(10000);

		StandaloneFileBrowser.OpenFolderPanelAsync("Export Instruction", startingDirectory, false, paths => {
			_shadowPanelRoot.Value.Hide();
			if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0])) {
				callback(paths[0]);
			}
			FileBrowserClosed?.Invoke();
		});
	}

	/// <summary>
	/// The chosen path arrives through SaveFile, so a cancel gives no callback.
	/// </summary>
	public void ExportInstructionAsPdf(string startingDirectory, string defaultFileName, StringDelegator callback) {
		var filters = new[] {
			new ExtensionFilter("PDF Files", new[] { "pdf" }),
			new ExtensionFilter("All Files", "*"),
		};
		SaveFile(callback, startingDirectory, defaultFileName, filters);
	}

	public void SelectInstructionBackgroundImage(StringDelegator callback) {
		ExtensionFilter[] filters = new[] {
			new ExtensionFilter("Image Files", new[] { "png", "jpg", "jpeg", "bmp" }),
			new ExtensionFilter("All Files", "*"),
		};
		OpenFile(callback, filters);
	}
	
	/// <summary>
	/// Because Current is set in Start rather than Awake, code running in other Awake methods still
	/// sees null.
	/// </summary>
	public void Start() {
		Current = this;
	}

	public void OnDestroy() {
		Current = null;
	}
	
	/// <summary>
	/// Result types for the dialogs: a chosen path, or the finished PovConfig built by
	/// ExportAsPovRay.
	/// </summary>
	public delegate void PovConfigDelegator(PovConfig povConf);

	public delegate void StringDelegator(string filePath);
}
