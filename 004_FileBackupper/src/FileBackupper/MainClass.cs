/*
 * Backs up or restores the files named on the command line, keeping copies in a "Setup Backups"
 * folder beside each file. In backup mode each existing source is copied into a timestamped folder
 * for the run, and again as name.backup or, if that exists, as the first free "name (n).backup".
 * With /from= the source is read from another directory under the same file name, but the backup
 * still goes beside the named path. In restore mode the highest-numbered backup in an unbroken
 * sequence is found, and its lines missing from the current file are appended under a marker
 * block. Main returns 0 when every argument is handled and 1 at the first exception.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace FileBackupper
{
    public static class MainClass
    {
        /// <summary>
        /// Subfolder created in each target file's directory to hold its backups.
        /// </summary>
        private const string BACKUP_FOLDER = "Setup Backups";

        /// <summary>
        /// Set by the first SaveBackupByDate call and reused by every later call in the process,
        /// even for files in other directories.
        /// </summary>
        private static string backupByDatePath = string.Empty;

        public static int Main(params string[] args)
        {
            try
            {
                bool IsRestore = false;
                bool isPath = false;
                int WhereToStart = 0;
                string from = "";
                // /from= must match exactly and be followed by the source directory. File names
                // then start at index 2, and restore mode cannot be combined with it.
                if ((args.Length > 1) && (args[0] == "/from=")) 
                    {
                    isPath = true;
                    from = args[1];
                    WhereToStart = 2;
                } else 
                    if ((args.Length > 0) && (String.Equals(args[0], "/restore", StringComparison.OrdinalIgnoreCase)))//если /restore
                        {
                        IsRestore = true;
                        WhereToStart = 1;
                    }
                // Each remaining argument is a target path. For "C:\app\a.ini" the first backup is
                // "C:\app\Setup Backups\a.ini.backup".
                for (int i = WhereToStart; i < args.Length; i++)
                    {
                    string destPath = Path.GetDirectoryName(args[i]);
                    destPath = Path.Combine(destPath, BACKUP_FOLDER);
                    string destinationPath = Path.GetFileName(args[i]) + ".backup";
                    destinationPath = Path.Combine(destPath, destinationPath);
                    if (!IsRestore)
                        {
                            string oldPath = args[i];
                            // Only the argument's file name is kept, and it is read from the
                            // /from= directory.
                            if (isPath)
                                {
                                    string oldFileName = Path.GetFileName(args[i]);
                                    oldPath = Path.Combine(from, oldFileName);
                                }
                            // Missing sources are skipped silently.
                            if (File.Exists(oldPath))
                            {
                                Directory.CreateDirectory(destPath);

                                // The dated copy is best effort, so a failure such as a same-named
                                // file already in the timestamp folder does not stop the numbered
                                // backup.
                                try {
                                    SaveBackupByDate(destPath, oldPath, destinationPath);
                                }
                                catch { }
                                if (!File.Exists(destinationPath))
                                {
                                    File.Copy(oldPath, destinationPath);
                                }
                                else
                                    {
                                        // Probes "name (1).backup", "name (2).backup" and so on,
                                        // stopping at the first free name so earlier backups are
                                        // never overwritten.
                                        int suffix = 1;
                                        bool isExist = true;
                                        while (isExist)
                                        {
                                            destinationPath = Path.Combine(destPath, Path.GetFileName(oldPath) + " (" + suffix + ").backup");
                                            suffix++;
                                            isExist = File.Exists(destinationPath);
                                        }
                                        File.Copy(oldPath, destinationPath);
                                    }
                            }
                        }
                        else 
                            {
                            int suffix = 1;
                            // Without a plain .backup nothing is restored, even if numbered copies
                            // exist.
                            if (!File.Exists(destinationPath))
                                continue;
                            // The loop leaves suffix one past the first missing number. If
                            // name.backup and (1) exist but (2) does not, suffix ends at 3, and
                            // minus 2 gives 1, the last existing copy. If only name.backup exists,
                            // suffix ends at 2 and falls back to name.backup.
                            while (File.Exists(destinationPath))
                            {
                                destinationPath = Path.Combine(destPath, Path.GetFileName(args[i]) + " (" + suffix + ").backup");
                                suffix++;
                            }
                            suffix -= 2;
                            if (suffix != 0)
                                destinationPath = Path.Combine(destPath, Path.GetFileName(args[i]) + " (" + suffix + ").backup");
                            else
                                destinationPath = Path.Combine(destPath, Path.GetFileName(args[i]) + ".backup");
                            List<string> dictionaryOfStrings = new List<string>(0);
                            List<string> dictionaryOfStrings1 = new List<string>();
                            List<string> dictionaryOfStrings2 = new List<string>();

                            // Both files are read fully before the writer below truncates the
                            // target. A missing target therefore throws here, which ends the whole
                            // run with 1.
                            dictionaryOfStrings1.AddRange(File.ReadAllLines(destinationPath));
                            dictionaryOfStrings2.AddRange(File.ReadAllLines(args[i]));

                            StreamWriter swRestore = new StreamWriter(args[i], false);

                            foreach (string str in dictionaryOfStrings2)
                            {
                                dictionaryOfStrings.Add(str);
                            }

                            List<string> dictionaryOfOld = new List<string>(0);
                            foreach (string str in dictionaryOfStrings1)
                            {
                                // A backup line is restored only if it is absent from the current
                                // file, is not a marker line containing #####, and has not been
                                // commented out with a leading # in the current file. Repeated
                                // lines are kept as often as they appear.
                                if ((!dictionaryOfStrings.Contains(str)) && (str.IndexOf("#####") < 0) && !(dictionaryOfStrings2.Contains("#" + str)))
                                {
                                    dictionaryOfOld.Add(str);
                                }
                            }
                            // The block is added only when something is restored, so a second
                            // restore does not re-add lines already appended.
                            if (dictionaryOfOld.Count > 0)
                            {
                                dictionaryOfStrings.Add("");
                                dictionaryOfStrings.Add("################## Added from backup: ###############");
                                dictionaryOfStrings.AddRange(dictionaryOfOld);
                                dictionaryOfStrings.Add("#####################################################");
                            }
                            foreach (string str in dictionaryOfStrings)
                            {
                                swRestore.WriteLine(str);
                            }
                            swRestore.Flush();
                            swRestore.Close();
                        }
                }

                return 0;
            }

            catch
            {
                return 1;

            }
        }

        /// <summary>
        /// Copies oldFile into the run's timestamp folder under newFile's name, which at the call
        /// site is always the plain name.backup. File.Copy does not overwrite, so a repeated name
        /// throws to the caller.
        /// </summary>
        private static void SaveBackupByDate(string path, string oldFile, string newFile)
        {
            // The folder name uses UTC time to the second and is placed under the first file's
            // backup directory.
            if (string.IsNullOrEmpty(backupByDatePath))
                backupByDatePath = Path.Combine(path, DateTime.Now.ToUniversalTime().ToString("yyyy_MM_dd H_mm_ss"));
            Directory.CreateDirectory(backupByDatePath);
            File.Copy(oldFile, Path.Combine(backupByDatePath, Path.GetFileName(newFile)));
        }
    }
}
