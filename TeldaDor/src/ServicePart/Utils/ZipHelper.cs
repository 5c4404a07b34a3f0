/*
 * Builds and extends zip archives with the Ionic.Zip library at best compression and 1 MiB
 * buffers, and logs and returns false instead of throwing on most failures. One CreateZip overload
 * copies existing source files into a fresh temporary directory and archives those copies under
 * chosen entry names. The other overload archives whole directories. AppendToZip adds files to an
 * existing archive, and if that archive cannot be read it rebuilds it through the file overload.
 * The file-based methods skip missing sources and any file IsFileLocked reports, so a successful
 * result can hold fewer entries than were requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using TeldaDor.Common;

namespace TeldaDor.ServicePart.Utils {
    internal static class ZipHelper {
        private static string TAG = "ZipHelper";
        /// <summary>
        /// 1048576 bytes is 1 MiB, and it is used for both the I/O buffer and the compression codec
        /// buffer.
        /// </summary>
        private const int BufferSize = 1048576;

        /// <summary>
        /// Creates a directory with a random name under the user's temp path and returns it; the
        /// caller must delete it.
        /// </summary>
        private static string GetTemporaryDirectory() {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Called right after each ZipFile is opened, before any AddFile or AddDirectory call.
        /// </summary>
        private static void ConfigureZip(ZipFile zip) {
            zip.BufferSize = BufferSize;
            zip.CodecBufferSize = BufferSize;
            zip.CompressionLevel = CompressionLevel.BestCompression;
        }

        /// <summary>
        /// Deletes recursively and does nothing when the directory is absent; the file overload
        /// calls it on success and on each handled failure.
        /// </summary>
        private static void DeleteDirectoryIfExists(string directory) {
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
        }

        /// <summary>
        /// Any existing archive is deleted first, and if that fails, false is returned before
        /// anything else happens. For example, sources a.log (missing) and b.log with NameInZip
        /// "logs/b.log" give one entry, logs/b.log, read from the temp copy of b.log.
        /// </summary>
        public static bool CreateZip(IEnumerable<ZipFileData> files, string zipFile) {
            try {
                if (File.Exists(zipFile)) File.Delete(zipFile);
            } catch (Exception e) {
                Log.Fatal(TAG, "Exception when deleting: " + e);
                return false;
            }
            Log.Info(TAG, "Creating zip file: " + zipFile);
            // Turns the input into an array once so it is enumerated a single time; an array is
            // used as it is.
            ZipFileData[] fileArray = files as ZipFileData[] ?? files.ToArray();
            List<ZipFileData> copiedFiles = new List<ZipFileData>(fileArray.Count());
            string tempDirectory = GetTemporaryDirectory();
            foreach (ZipFileData file in fileArray) {
                try {
                    if (!File.Exists(file.Path)) {
                        continue;
                    }
                    // Copies keep only the file name, so two sources with the same name collide:
                    // File.Copy refuses the existing target, and the catch below falls back to the
                    // original path.
                    string copyPath = Path.Combine(tempDirectory, Path.GetFileName(file.Path));
                    File.Copy(file.Path, copyPath);
                    Console.WriteLine("Copied from " + file.Path + " to " + copyPath);
                    copiedFiles.Add(new ZipFileData(copyPath, file.NameInZip));
                } catch (Exception e) {
                    Console.WriteLine("Exception when copying: " + e);
                    // When the copy fails, the original path is kept, so the file can still be
                    // archived if it can be opened exclusively.
                    copiedFiles.Add(file);
                }
            }
            try {
                using (ZipFile zip = new ZipFile(zipFile)) {
                    ConfigureZip(zip);
                    foreach (ZipFileData file in copiedFiles) {
                        // Checked again because a fallback entry points at the original file,
                        // which may be missing or held open by another process.
                        if (!File.Exists(file.Path) || IsFileLocked(file.Path)) {
                            continue;
                        }
                        try {
                            ZipEntry entry = zip.AddFile(file.Path);
                            // Overwrites the name AddFile assigned; when NameInZip is empty, the
                            // bare file name is used, so the entry sits at the archive root.
                            entry.FileName = string.IsNullOrEmpty(file.NameInZip) ? Path.GetFileName(file.Path) : file.NameInZip;
                        } catch (Exception e) {
                            Log.Fatal(TAG, "Exception while adding file entry: " + e);
                            // Stops at the first entry that cannot be added and discards the temp
                            // copies, returning before Save.
                            DeleteDirectoryIfExists(tempDirectory);
                            return false;
                        }
                    }
                    try {
                        // The copies are deleted only after Save, because Save reads the entry
                        // contents from them.
                        zip.Save();
                        DeleteDirectoryIfExists(tempDirectory);
                    } catch (Exception e) {
                        Log.Fatal(TAG, "Exception when creating: " + e);
                        DeleteDirectoryIfExists(tempDirectory);
                        return false;
                    }
                    Log.Info(TAG, "Zip file created");
                    return true;
                }
            } catch (ZipException e) {
                Log.Error("ZipHelper", "ZipException caught in CreateZip (ZipFileData): " + e.Message);
                DeleteDirectoryIfExists(tempDirectory);
                return false;
            }
        }

        /// <summary>
        /// Adds each existing directory recursively under a top-level folder named after its last
        /// path segment, so C:\Logs\App becomes App. Missing directories are skipped, and Save
        /// still runs and returns true when none exist.
        /// </summary>
        public static bool CreateZip(IEnumerable<string> directories, string zipFile) {
            try {
                if (File.Exists(zipFile)) File.Delete(zipFile);
            } catch (Exception e) {
                Log.Fatal(TAG, "Exception when deleting: " + e);
                return false;
            }
            Log.Info(TAG, "Creating zip file: " + zipFile);
            try {
                using (ZipFile zip = new ZipFile(zipFile)) {
                    ConfigureZip(zip);
                    foreach (string directory in directories) {
                        if (!Directory.Exists(directory)) {
                            continue;
                        }
                        try {
                            zip.AddDirectory(directory, Path.GetFileName(directory));
                        } catch (Exception e) {
                            Log.Fatal(TAG, "Exception while adding directory: " + e);
                            return false;
                        }
                    }
                    try {
                        zip.Save();
                    } catch (Exception e) {
                        Log.Fatal(TAG, "Exception when creating: " + e);
                        return false;
                    }
                    Log.Info(TAG, "Zip file created");
                    return true;
                }
            } catch (ZipException e) {
                Log.Error("ZipHelper", "ZipException caught in CreateZip (directories): " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Requires zipFile to exist and returns false otherwise. New entries are read straight
        /// from their source paths without temp copies, so a file held open elsewhere is skipped.
        /// </summary>
        public static bool AppendToZip(IEnumerable<ZipFileData> files, string zipFile) {
            if (!File.Exists(zipFile)) return false;
            Log.Info(TAG, "Appending zip file: " + zipFile);
            // Made into an array because the fallback CreateZip calls reuse the same items.
            ZipFileData[] fileArray = files as ZipFileData[] ?? files.ToArray();
            try {
                using (ZipFile zip = ZipFile.Read(zipFile)) {
                    ConfigureZip(zip);
                    foreach (ZipFileData file in fileArray) {
                        if (!File.Exists(file.Path) || IsFileLocked(file.Path)) {
                            continue;
                        }
                        try {
                            ZipEntry entry = zip.AddFile(file.Path);
                            entry.FileName = string.IsNullOrEmpty(file.NameInZip) ? Path.GetFileName(file.Path) : file.NameInZip;
                        } catch (Exception e) {
                            Log.Fatal(TAG, "Exception while adding entry: " + e);
                            return false;
                        }
                    }
                    try {
                        zip.Save();
                    } catch (Exception e) {
                        Log.Fatal(TAG, "Exception when adding: " + e);
                        return false;
                    }
                    Log.Info(TAG, "Zip file appended");
                    return true;
                }
            } catch (ZipException) {
                Log.Error(TAG, "Failed to read file as ZIP, let's recreate");
                return CreateZip(fileArray, zipFile);
            } catch (FileNotFoundException) {
                Log.Error(TAG, "Failed to find file as ZIP, let's recreate");
                return CreateZip(fileArray, zipFile);
            }
        }

        /// <summary>
        /// Treats a file as locked when it cannot be opened for read and write with no sharing. Any
        /// exception counts, so a read-only, inaccessible or vanished file also returns true and
        /// callers skip it. The handle is closed at once.
        /// </summary>
        private static bool IsFileLocked(string path) {
            FileStream stream = null;
            try {
                FileInfo fileInfo = new FileInfo(path);
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            } catch (Exception) {
                return true;
            } finally {
                if (stream != null) {
                    stream.Close();
                    stream.Dispose();
                }
            }
            return false;
        }
    }
}
