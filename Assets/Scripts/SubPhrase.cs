/// <summary> One subtitle phrase of an SRT file. </summary>
public class SubPhrase {
	public string phrase;
}
