using System;

/// <summary>
/// A message id as the XML gives it: strings file, string number and flags. It is valid when the
/// loaded tables hold that string; (0,0), the default value, names no string.
/// </summary>
public struct StringsHelper {
	private int fileNum;
	private int strNum;
	private string flags;

	public StringsHelper(StringID id) {
		fileNum = id != null ? id.id0 : -1;
		strNum = id != null ? id.id1 : -1;
		flags = null;
	}

	public static StringsHelper Create(int fileNum, int strNum, string flags) {
		StringsHelper sh = new StringsHelper();
		sh.fileNum = fileNum;
		sh.strNum = strNum;
		sh.flags = flags;
		return sh;
	}

	public static StringsHelper Create(int fileNum, int strNum) {
		return Create(fileNum, strNum, null);
	}

	public static StringsHelper Create(StringID id, string flags) {
		StringsHelper sh = new StringsHelper(id);
		sh.flags = flags;
		return sh;
	}

	private string Text {
		get {
			string[][] table = TextMessageDB.strings;
			if(fileNum < 0 || strNum < 0 || fileNum + strNum == 0 || fileNum >= table.Length || table[fileNum] == null || strNum >= table[fileNum].Length)
				return null;
			return table[fileNum][strNum];
		}
	}

	public bool IsValid {
		get { return Text != null; }
	}

	/// <summary> Flags are a list such as "silent" or "silent,other". </summary>
	public bool CheckFlag(string flag) {
		return flags != null && Array.IndexOf(flags.Split(',', ' ', ';'), flag) >= 0;
	}

	/// <summary> The string, or an empty one when it is not loaded. </summary>
	public string GetString() {
		return Text ?? string.Empty;
	}
}
