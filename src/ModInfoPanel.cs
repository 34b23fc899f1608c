/*
 * Shows one mod's details in a scrolling vertical layout: title, author and version line,
 * thumbnail, description, workshop id, file list, validation text, and a button that opens the mod
 * in the workshop. ShowModInfo records the mod, clears every field with CleanUp, and then starts a
 * coroutine that loads the thumbnail from disk before filling the text. Both coroutines compare
 * the current modInfo with the one they started for. Each stops if another mod was picked while it
 * waited.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class ModInfoPanel : ScrollViewWrapperPanel
{
	ModInfo modInfo;
	TextWrapper title;
	RawImageWrapper thumb;
	TextWrapper workshopId;
	TextWrapper versionAndAuthor;
	TextWrapper desc;
	TextWrapper fileList;
	TextWrapper validation;
	FlatImageTextButton openInWorkshop;

	public override void CreateUI ()
	{
		base.CreateUI ();
		AddScrollBar (18f);

		Add(out Layout mainLayout);
		mainLayout
			.Vertical()
			.Spacing(10)
			.Padding(50, 50, 50, 50)
			.Anchor(AnchorPresets.StretchAll)
			.OpenStyle(StyleSheet.AllCaps);
				mainLayout.Add(out title)
					.Finish();
				mainLayout.CloseStyle()
				.Add(out versionAndAuthor)
					.Finish ()
				.Add(out thumb)
					.Finish ()
				.OpenStyle(StyleSheet.ModInfoMainText)
				.Add(out desc)
					.Finish ()
				.Add(out workshopId)
					.Finish()
				.Add(out fileList)
					.Finish ()
				.Add(out validation)
					.Finish()
				.CloseStyle()
				.Finish();
		
		SetScrollableArea (mainLayout.rectTransform);
		// Lets the layout grow to its preferred height, so the scrolled area matches the content.
		mainLayout.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

		// The thumbnail and the workshop button stay hidden until a mod supplies them.
		thumb.gameObject.SetActive(false);
		thumb.rectTransform.localScale = 0.8f*Vector3.one;

		OpenStyle(StyleSheet.OpenInWorkshop)
			.Add(out openInWorkshop)
				.Image("popout_window",0.5f)
				.Text(SS.Get("openInWorkshop"))
				.OnClick(OpenInWorkshop)
				.Anchor(AnchorPresets.MiddleRight)
				.Pivot(PivotPresets.MiddleRight)
				.X(-20)
				.Width(200)
				.Height(50)
				.Finish()
			.CloseStyle();
		openInWorkshop.gameObject.SetActive(false);
	}

	public override void Style ()
	{
		base.Style ();
	}

	internal void ShowModInfo (ModInfo modInfo)
	{
		this.modInfo = modInfo;
		modInfo.SetNotNewlyUpdated();

		CleanUp ();

		StartCoroutine(SetThumbAndSetInfo(modInfo));
	}

	public IEnumerator SetThumbAndSetInfo (ModInfo modInfo)
	{
		yield return LoadThumb (modInfo.GetThumbName());
		// A newer ShowModInfo call made while the thumbnail loaded makes this data stale, so
		// nothing is written.
		if (this.modInfo != modInfo)
			yield break;

		ScrollToTop ();

		title.Text (modInfo.folderName);

		string versionAndAuthorText = string.Empty;
		// The author and version parts are each added only when present, author first.
		if(modInfo.author != null)
			versionAndAuthorText += SS.Get("modAuthor",modInfo.author);
		if(modInfo.version != null)
			versionAndAuthorText += SS.Get("modVersion",modInfo.version);
		versionAndAuthor.Text(versionAndAuthorText);

		desc.Text (modInfo.desc);
		// The file list is shown when the workshop id is 0 or the mod is owned by this user; other
		// workshop mods show an empty list.
		if(modInfo.workshopId == 0 || modInfo.ownedByThisUser)
			fileList.Text (modInfo.GetFileList ());
		else
			fileList.Text (string.Empty);
		validation.Text (modInfo.GetValidationString());

		openInWorkshop.gameObject.SetActive(modInfo.workshopId != 0);
		
		yield break;
	}

	IEnumerator LoadThumb (string path)
	{
		if(System.IO.File.Exists(path))
		{
			// Builds a file URL, with backslashes turned into forward slashes, so
			// UnityWebRequestTexture can load the local image.
			using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture ("file:///" + path.Replace("\\", "/"))) 
			{
				yield return webRequest.SendWebRequest ();
				// Drops the result if the panel was cleared or a different mod's thumbnail is now
				// wanted.
				if (modInfo == null || modInfo.GetThumbName () != path)
					yield break;

				if (webRequest.isNetworkError) 
				{
					Debug.LogException(new System.Exception("Error trying to load mod thumb. Hiding for now."));
					thumb.gameObject.SetActive(false);
				} 
				else 
				{
					var texture = DownloadHandlerTexture.GetContent (webRequest);
					// The texture is sized against the title's current width.
					thumb.Texture (texture, title.rectTransform.rect.width);
					thumb.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			// With no file on disk, no thumbnail is shown.
			thumb.gameObject.SetActive(false);
		}
	}

	public void CleanUp ()
	{
		thumb.CleanUp();
		thumb.gameObject.SetActive(false);
		versionAndAuthor.Text (string.Empty);
		desc.Text (string.Empty);
		fileList.Text (string.Empty);
		validation.Text (string.Empty);
		title.Text(string.Empty);
		openInWorkshop.gameObject.SetActive(false);
	}

	void OpenInWorkshop ()
	{
		modInfo.OpenInWorkshop();
	}
}
