/// <summary>
/// Backs up the files named on the command line and later merges the newest backup back into each
/// working file. In backup mode, each existing source file is copied into a time-stamped snapshot
/// directory and into a ".currfile" backup, or into the first free numbered ".otherfile" name once
/// that exists. With "/workingonly", the newest backup is found by probing those numbered names.
/// Its lines that the working file lacks are appended between ".changetag" and ".endchangetag"
/// markers. The snapshot directory is kept in a static field, so all snapshot copies in one process
/// share it.
/// </summary>
public static class FileMerger {
	private static string dir4header = string.Empty;

	public static int Run(string[] args) {
		bool workingOnly;
		bool useSourcePath;
		int index;
		string sourcePath;
		string backupDir;
		string backupFile;
		string file;
		string fileName;
		int number;
		bool exists;
		int lastNumber;
		System.Collections.Generic.List<string> merged;
		System.Collections.Generic.List<string> backupLines;
		System.Collections.Generic.List<string> currentLines;
		System.IO.StreamWriter writer;
		System.Collections.Generic.List<string> changes;
		try {
			workingOnly = false;
			useSourcePath = false;
			index = 0;
			sourcePath = string.Empty;
			// "/srcpath" is matched case-sensitively and needs a following value, while
			// "/workingonly" ignores case; any other first argument is treated as a file.
			if (args.Length > 1 && args[0] == "/srcpath") {
				useSourcePath = true;
				sourcePath = args[1];
				index = 2;
			} else {
				if (args.Length > 0 && args[0].Equals("/workingonly", System.StringComparison.OrdinalIgnoreCase)) {
					workingOnly = true;
					index = 1;
				}
			}
			while (index < args.Length) {
				backupDir = System.IO.Path.GetDirectoryName(args[index]);
				backupDir = System.IO.Path.Combine(backupDir, "\\backup");
				backupFile = System.IO.Path.GetFileName(args[index]) + ".currfile";
				backupFile = System.IO.Path.Combine(backupDir, backupFile);
				if (!workingOnly) {
					file = args[index];
					// Only the argument's file name is looked up in the source path, while the
					// backup location still comes from the argument itself.
					if (useSourcePath) {
						fileName = System.IO.Path.GetFileName(args[index]);
						file = System.IO.Path.Combine(sourcePath, fileName);
					}
					if (System.IO.File.Exists(file)) {
						System.IO.Directory.CreateDirectory(backupDir);
						backupFile = System.IO.Path.Combine(backupDir, backupFile);
						try {
							// Snapshot failures are swallowed, so they never stop the backup copy
							// below.
							CopyToSnapshot(backupDir, file, backupFile);
						} catch {
						}
						if (!System.IO.File.Exists(backupFile)) {
							System.IO.File.Copy(file, backupFile);
						} else {
							// Probes ".otherfile1.otherfile", ".otherfile2.otherfile" and so on
							// until a name is free, so earlier backups are not overwritten.
							number = 1;
							exists = true;
							while (exists) {
								backupFile = System.IO.Path.Combine(backupDir, System.IO.Path.GetFileName(file) + ".otherfile" + number.ToString() + ".otherfile");
								number++;
								exists = System.IO.File.Exists(backupFile);
							}
							System.IO.File.Copy(file, backupFile);
						}
					}
				} else {
					// Example: if ".currfile", otherfile1 and otherfile2 exist, the loop exits
					// with lastNumber 4, and subtracting 2 selects otherfile2. If only ".currfile"
					// exists, it ends at 2, which gives 0 and falls back to ".currfile".
					lastNumber = 1;
					if (System.IO.File.Exists(backupFile)) {
						while (System.IO.File.Exists(backupFile)) {
							backupFile = System.IO.Path.Combine(backupDir, System.IO.Path.GetFileName(args[index]) + ".otherfile" + lastNumber.ToString() + ".otherfile");
							lastNumber++;
						}
						lastNumber -= 2;
						if (lastNumber != 0) {
							backupFile = System.IO.Path.Combine(backupDir, System.IO.Path.GetFileName(args[index]) + ".otherfile" + lastNumber.ToString() + ".otherfile");
						} else {
							backupFile = System.IO.Path.Combine(backupDir, System.IO.Path.GetFileName(args[index]) + ".currfile");
						}
						merged = new System.Collections.Generic.List<string>(0);
						backupLines = new System.Collections.Generic.List<string>();
						currentLines = new System.Collections.Generic.List<string>();
						backupLines.AddRange(System.IO.File.ReadAllLines(backupFile));
						currentLines.AddRange(System.IO.File.ReadAllLines(args[index]));
						// Both files are read before this writer truncates the working file, so
						// the current lines survive.
						writer = new System.IO.StreamWriter(args[index], false);
						foreach (string line in currentLines) {
							merged.Add(line);
						}
						changes = new System.Collections.Generic.List<string>(0);
						foreach (string line in backupLines) {
							// Duplicate missing lines are all kept.
							if (!merged.Contains(line) && line.IndexOf(".allfile") < 0 && !currentLines.Contains(".drafttag" + line)) {
								changes.Add(line);
							}
						}
						if (changes.Count > 0) {
							merged.Add(string.Empty);
							merged.Add(".changetag");
							merged.AddRange(changes);
							merged.Add(".endchangetag");
						}
						foreach (string line in merged) {
							writer.WriteLine(line);
						}
						writer.Flush();
						writer.Close();
					}
				}
				index++;
			}
			return 0;
		} catch {
			return 1;
		}
	}

	private static void CopyToSnapshot(string backupDir, string file, string backupFile) {
		// The directory is set only on the first call, so later calls reuse it even when backupDir
		// differs.
		if (string.IsNullOrEmpty(dir4header)) {
			System.DateTime now = System.DateTime.Now;
			System.DateTime utcNow = now.ToUniversalTime();
			dir4header = System.IO.Path.Combine(backupDir, utcNow.ToString("yyyyMMdd_HHmmss"));
		}
		System.IO.Directory.CreateDirectory(dir4header);
		// The copy is named after backupFile, and File.Copy throws if that name already exists.
		System.IO.File.Copy(file, System.IO.Path.Combine(dir4header, System.IO.Path.GetFileName(backupFile)));
	}
}
