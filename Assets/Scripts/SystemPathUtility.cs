/// <summary> Path text helpers for the files read from the data folders. </summary>
public static class SystemPathUtility {
	/// <summary> Forward slashes only, no doubled ones, no trailing one: "Menu//logo" gives "Menu/logo". </summary>
	public static string FixPath(string path) {
		path = path.Replace('\\', '/');
		while(path.Contains("//"))
			path = path.Replace("//", "/");
		return path.Length > 1 ? path.TrimEnd('/') : path;
	}

	public static string JoinPath(string path1, string path2) {
		return FixPath(path1 + "/" + path2);
	}
}
