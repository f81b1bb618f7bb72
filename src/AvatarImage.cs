/*
 * Shows a user's avatar in a RawImage by loading it from a per-user file under the persistent data
 * folder or, when that file is absent, downloading it through the server request manager and
 * caching it there. Show fixes filePath and lastUrl, which OnDownload then uses for writing,
 * retrying and showing the result.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UBuild;

using BestHTTP;

public class AvatarImage : MonoBehaviour {
	[HideInInspector]
	public int uid;

	public RawImage image;
	public Texture2D texture;
	public Texture2D vopros;

	private string filePath;
	private int tryCounter = 0;
	private string lastUrl;

	public void Show(string url, int uid){
		if (string.IsNullOrEmpty (url)) return;

		this.uid = uid;
		// Keeps what follows the last '/', e.g. "a/b/c.png" gives "c.png"; with no slash the whole
		// url is kept.
		string lastPartOfUrl = url.Substring (url.LastIndexOf('/') + 1);
		// The cache name joins uid and the url's last segment, e.g. uid 7 with ".../p.png" gives
		// "7_avatar_p.png", so equal file names from different users don't collide.
		string avatarPath = Application.persistentDataPath + "/" + uid + "_avatar_" + lastPartOfUrl;
		if (!IsInsideFolder (avatarPath, Application.persistentDataPath)) {
			Debug.LogWarning ("Avatar path is outside of the data folder: " + avatarPath);
			return;
		}
		filePath = avatarPath;

		if (File.Exists (filePath)) {
			Debug.Log ("Avatar found on cache! Path is: " + filePath);
			ShowImage (filePath);
			return;
		}

		// Kept so retries in OnDownload can request the same url again.
		lastUrl = url;
		ServerRequestManager requestManager = ServiceLocator.GetInstance ().serverRequestManager;
		requestManager.DownloadImage (OnDownload, url);
	}

	void OnDownload(HTTPRequest request, HTTPResponse response) {
		try {
			List<byte[]> fragments = response.GetStreamedFragments ();
	
			// Append lets fragments from successive streaming callbacks build one file, which is
			// shown only once streaming is finished.
			using (FileStream fs = new FileStream (filePath, FileMode.Append)) {
				foreach (var fragment in fragments) {
					fs.Write (fragment, 0, fragment.Length); // Write to the file
				}
			}

			if (response.IsStreamingFinished) {
				Debug.Log ("Download avatar finished!");
				tryCounter = 0;
				ShowImage (filePath);
			}
		} catch (Exception) {
			// A retry writes the whole file anew, and a failed download leaves nothing in the cache.
			File.Delete (filePath);
			// Counter values 0, 1 and 2 each allow another request, so after three retries the
			// vopros texture is shown instead.
			if (tryCounter <= 2) {
				tryCounter++;
				ServerRequestManager requestManager = ServiceLocator.GetInstance ().serverRequestManager;
				requestManager.DownloadImage (OnDownload, lastUrl);
			} else {
				image.texture = vopros;
				Debug.LogWarning ("Download avatar failed");
			}


			throw;
		}
	}

	private static bool IsInsideFolder(string path, string folder) {
		try {
			// The trailing separator stops a sibling such as "/data-other/x" from matching
			// "/data".
			string fullFolder = Path.GetFullPath (folder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath (path).StartsWith (fullFolder, StringComparison.Ordinal);
		} catch (Exception) {
			// A path that GetFullPath cannot resolve counts as outside.
			return false;
		}
	}

	private void ShowImage(string filePath){
		byte[] fileRawData = System.IO.File.ReadAllBytes(filePath);
		// The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
		texture = new Texture2D(2, 2);
		texture.LoadImage(fileRawData);
		image.texture = texture;
	}
}
