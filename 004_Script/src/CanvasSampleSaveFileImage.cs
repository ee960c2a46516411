using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// This example demonstrates how to use Save File dialog to create
// and save a new PNG image to a file on user's disk.
[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler {
	public string Title = "";
	public string Directory = "";
	public string FileName = "";
	public string Extension = "";

	private byte[] _textureBytes;

	/// <summary>
	/// The PNG is built once: a 100×100 solid red RGB24 texture without mipmaps. The same bytes are
	/// written on every save.
	/// </summary>
	void Awake() {
		// Fill Texture
		int tWidth = 100;
		int tHeight = 100;
		Texture2D tTexture2D = new Texture2D(tWidth, tHeight, TextureFormat.RGB24, false);
		for (int x = 0; x < tWidth; x++) {
			for (int y = 0; y < tHeight; y++) {
				tTexture2D.SetPixel(x, y, Color.red);
			}
		}
		// Commits the SetPixel writes to the texture.
		tTexture2D.Apply();

		// Save byte array
		_textureBytes = tTexture2D.EncodeToPNG();

		// Destroy the created Texture2D to prevent memory leaks
		Destroy(tTexture2D);
	}
	
	public void OnPointerDown(PointerEventData eventData) {}

	void Start() {
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	public void OnClick() {
		var path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
		// A cancel returns an empty path, so nothing is written. An existing file at the chosen
		// path is overwritten.
		if (!string.IsNullOrEmpty(path)) {
			File.WriteAllBytes(path, _textureBytes);
		}
	}
}
