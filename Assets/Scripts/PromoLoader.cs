using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The promo titles, read from the promo folder under StreamingAssets: each "name.txt" holds a
/// title's URL and "name.png" its icon. Every title gets a clickable plane (a BoxCollider at scale 0
/// under this object) for PromoPopup. The folder is read on the first question after creation or
/// after CancelLoad, which lets go of the planes and icons while the player is away from the menu.
/// </summary>
public class PromoLoader : DynamicManager<PromoLoader>
{
	public class PromoObject
	{
		public Transform plane;
		public string url;
	}

	// An unlit textured material, the plainest one that shows an icon.
	private const string iconShader =
		"Shader \"PromoIcon\" { Properties { _MainTex (\"Icon\", 2D) = \"white\" {} } SubShader { Pass { SetTexture [_MainTex] } } }";

	private PromoObject[] icons;

	public bool IsReady
	{
		get { return GameIcons.Length > 0; }
	}

	public PromoObject[] GameIcons
	{
		get
		{
			if (icons == null)
				Load();
			return icons;
		}
	}

	public void CancelLoad()
	{
		if (icons == null)
			return;
		foreach (PromoObject title in icons)
		{
			if (title.plane.renderer.material.mainTexture != null)
				Destroy(title.plane.renderer.material.mainTexture);
			Destroy(title.plane.gameObject);
		}
		icons = null;
	}

	private void Load()
	{
		string dir = Path.Combine(Application.streamingAssetsPath, GameDataGlobals.promoDirName);
		string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.txt") : new string[0];
		Array.Sort(files, StringComparer.Ordinal);

		icons = new PromoObject[files.Length];
		int count = 0;
		foreach (string file in files)
		{
			string url = File.ReadAllText(file).Trim();
			if (url.Length == 0)
				continue;
			string name = Path.GetFileNameWithoutExtension(file);

			GameObject plane = new GameObject(name);
			plane.transform.parent = transform;
			plane.transform.localPosition = Vector3.zero;
			plane.transform.localScale = Vector3.zero;
			plane.AddComponent<MeshRenderer>();
			plane.AddComponent<BoxCollider>();
			plane.renderer.material = new Material(iconShader);

			StAsTexture2DItem image = new StAsTexture2DItem(GameDataGlobals.promoDirName + "/" + name, ".png");
			if (image.Status == DataItem.DataStatus.Loaded)
				plane.renderer.material.mainTexture = image.TextureData;
			image.Flush();

			icons[count] = new PromoObject();
			icons[count].plane = plane.transform;
			icons[count].url = url;
			count++;
		}
		Array.Resize(ref icons, count);
	}
}
