using UnityEngine;
using System.Collections;
using System.IO;

public class PageUpdater : MonoBehaviour
{
	public string pageName;

	public void UpdatePage()
	{
		StartCoroutine(CopyPage());
	}

	private IEnumerator CopyPage()
	{
		// the page comes on a later frame, as a download would, so a popup hidden in the meantime gets no web view
		yield return null;

		// Resources are looked up without the extension, but the copy keeps pageName whole, so
		// "faq.html" loads "faq".
		TextAsset page = (TextAsset)Resources.Load(Path.GetFileNameWithoutExtension(pageName), typeof(TextAsset));
		if (page != null)
		{
			File.WriteAllText(Application.persistentDataPath + "/" + pageName, page.text);
		}

		SendMessage("OnPageUpdated", page != null);
	}
}
