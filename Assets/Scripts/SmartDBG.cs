using System;
using System.IO;

/// <summary> Debug helpers: the log redirect sends the game's log output to log.txt in the save folder. </summary>
public static class SmartDBG {
	private static TextWriter stdOut, stdErr;
	private static StreamWriter logFile;

	public static void EnableLogRedirect() {
		DirectoryInfo dir = GameDataManager.PrepareSaveLocation();
		if(logFile != null || dir == null)
			return;
		logFile = new StreamWriter(Path.Combine(dir.FullName, "log.txt"), true);
		logFile.AutoFlush = true;
		stdOut = Console.Out;
		stdErr = Console.Error;
		Console.SetOut(logFile);
		Console.SetError(logFile);
	}

	public static void DisableLogRedirect() {
		if(logFile == null)
			return;
		Console.SetOut(stdOut);
		Console.SetError(stdErr);
		logFile.Close();
		logFile = null;
	}
}
