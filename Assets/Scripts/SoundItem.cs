using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// One entry of a sound table. The clip is read when the item is made, from the WAV file named by
/// the entry under GameDataGlobals.SoundsRoot; its header gives the clip's length. An entry with no
/// file name is an empty item (the silence slot); a missing or unreadable file gives Error. Both
/// hand a null clip to RequestClip, which the channels take as "stop".
/// </summary>
public class SoundItem : DataItem
{
	private SoundFileDesc desc;
	private AudioClip clip;
	private DataStatus status = DataStatus.Null;

	public SoundItem(SoundFileDesc desc)
	{
		this.desc = desc;
		if(isEmpty)
		{
			status = DataStatus.Loaded;
			return;
		}

		try
		{
			byte[] data = File.ReadAllBytes(new Uri(GameDataGlobals.SoundsRoot + "/" + desc.filename + ".wav").LocalPath);
			int channels = 0, frequency = 0, blockAlign = 0, samples = 0;
			// RIFF chunks after the 12-byte header: "fmt " holds the format, "data" the samples.
			for(int pos = 12; pos + 8 <= data.Length; )
			{
				string id = Encoding.ASCII.GetString(data, pos, 4);
				int size = BitConverter.ToInt32(data, pos + 4);
				if(id == "fmt ")
				{
					channels = BitConverter.ToInt16(data, pos + 10);
					frequency = BitConverter.ToInt32(data, pos + 12);
					blockAlign = BitConverter.ToInt16(data, pos + 20);
				}
				else if(id == "data")
				{
					samples = size / blockAlign;
				}
				pos += 8 + size + (size & 1);
			}
			clip = AudioClip.Create(desc.filename, samples, channels, frequency, false, false);
			status = DataStatus.Loaded;
		}
		catch(Exception)
		{
			status = DataStatus.Error;
		}
	}

	public override DataStatus Status {get {return status;}}

	public bool isEmpty {get {return string.IsNullOrEmpty(desc.filename);}}

	public SoundFileDesc.SndType sndType {get {return desc.type;}}

	public void RequestClip(Action<AudioClip, object> callback, object issuer)
	{
		callback(clip, issuer);
	}

	public override void Flush()
	{
		clip = null;
		status = DataStatus.Dump;
	}

	public override void Tick(float dtime) {}
}
