/*
 * Loads the text once in the constructor, then registers with ExtDataLoadManager when one exists;
 * Flush drops the text and deregisters.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Text file read straight from StreamingAssets with file IO, registered with the load manager on
/// creation. A missing file gives Error.
/// </summary>
public class StAsTextItem : DataItem
{
	private string text;
	/// <summary>
	/// Starts as Error, so the early return and a failed read both leave it there.
	/// </summary>
	private DataStatus status = DataStatus.Error;

	public StAsTextItem(string relativeUrl, string extension)
	{
		string streamingAssetsPath = Application.streamingAssetsPath;
		// A URL path cannot be opened with File IO, so the item stays Error and is never
		// registered.
		if(streamingAssetsPath.Contains("://"))
		{
			return;
		}

		streamingAssetsPath = SystemPathUtility.FixPath(streamingAssetsPath);
		relativeUrl = SystemPathUtility.FixPath(relativeUrl);

		try
		{
			// The extension is added after the join, e.g. "Menu/logo" plus ".txt" reads
			// Menu/logo.txt.
			text = File.ReadAllText(SystemPathUtility.JoinPath(streamingAssetsPath, relativeUrl) + extension);
			status = DataStatus.Loaded;
		} catch(Exception)
		{
			text = null;
		}

		if(ExtDataLoadManager.Instance != null)
		{
			ExtDataLoadManager.Instance.RegisterItem(this, true);
		}
	}

	public override DataStatus Status {get {return status;}}
	public string Text {get {return text;}}

	public override void Flush()
	{
		// Only Loaded becomes Dump; an Error item keeps Error but still drops its text and
		// deregisters.
		if(status == DataStatus.Dump) {return;}
		if(status == DataStatus.Loaded) {status = DataStatus.Dump;}
		text = null;

		if(ExtDataLoadManager.Instance != null)
		{
			ExtDataLoadManager.Instance.DeregisterItem(this);
		}
	}

	public override void Tick(float dtime) {}
}
