/*
 * Wires the required Button so a click opens a native open-file dialog, then a coroutine reads the
 * first chosen file and shows its text in the output label.
 */
using System.Collections;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

// This example demonstrates how to use Open File dialog to load
// text from a file through its URI.
[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler {
	public string Title = "";
	public string FileName = "";
	public string Directory = "";

	public string Extension = "";
	public bool Multiselect = false;

	public Text output;

	public void OnPointerDown(PointerEventData eventData) {
	}

	void Start() {
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	private void OnClick() {
		var paths = StandaloneFileBrowser.OpenFilePanel(Title, Directory, Extension, Multiselect);
		if (paths.Length > 0) {
			// Only the first path is used, even with Multiselect on. Uri.AbsoluteUri turns a local
			// path into a file URL that UnityWebRequest can fetch.
			StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
		}
	}

	private IEnumerator OutputRoutine(string url) {
		using (UnityWebRequest www = UnityWebRequest.Get(url))
			{
			yield return www.SendWebRequest();

			// On a network or HTTP error the label keeps its old text.
			if (www.isNetworkError || www.isHttpError) {
				yield break;
			}

			output.text = www.downloadHandler.text;
		}
	}
}
