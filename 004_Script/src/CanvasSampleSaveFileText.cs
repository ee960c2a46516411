using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// This example demonstrates how to use Save File dialog to create,
// edit and save a new text file to a file on user's disk.
[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler {
	public string Title = "";
	public string Directory = "";
	public string FileName = "";
	public string Extension = "";

	/// <summary>
	/// The same fixed text is written on every click.
	/// </summary>
	private string _data = "Example text created by StandaloneFileBrowser";

	public void OnPointerDown(PointerEventData eventData) {}

	void Start() {
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	public void OnClick() {
		var path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
		// A cancel returns an empty path, so nothing is written. An existing file is overwritten.
		if (!string.IsNullOrEmpty(path)) {
			File.WriteAllText(path, _data);
		}
	}
}
