using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Reads SubRip subtitles (a number, "hh:mm:ss,mmm --> hh:mm:ss,mmm", text lines, a blank line)
/// and gives the phrase shown at the time summed by Tick: the same SubPhrase while it lasts, null
/// between phrases.
/// </summary>
public class SrtProcessor
{
	private List<SubPhrase> phrases = new List<SubPhrase>();
	private List<float> starts = new List<float>();
	private List<float> ends = new List<float>();
	private float time;

	public SrtProcessor(string srtText)
	{
		string[] lines = srtText.Replace("\r", "").Split('\n');
		for(int i = 0; i < lines.Length; ++i)
		{
			int arrow = lines[i].IndexOf("-->");
			if(arrow < 0) continue;

			starts.Add(ParseTime(lines[i].Substring(0, arrow)));
			ends.Add(ParseTime(lines[i].Substring(arrow + 3)));
			List<string> text = new List<string>();
			while(i + 1 < lines.Length && lines[i + 1].Trim().Length > 0)
			{
				text.Add(lines[++i]);
			}
			SubPhrase ph = new SubPhrase();
			ph.phrase = string.Join("\n", text.ToArray());
			phrases.Add(ph);
		}
	}

	private static float ParseTime(string s)
	{
		string[] p = s.Trim().Replace(',', '.').Split(':');
		return int.Parse(p[0]) * 3600 + int.Parse(p[1]) * 60 + float.Parse(p[2], CultureInfo.InvariantCulture);
	}

	public void Tick(float dtime)
	{
		time += dtime;
	}

	public SubPhrase GetPhrase()
	{
		for(int i = 0; i < phrases.Count; ++i)
		{
			if(time >= starts[i] && time < ends[i]) return phrases[i];
		}
		return null;
	}
}
