using System;
using System.IO;
using TeldaDor.Common;

namespace TeldaDor.ServicePart.Utils {
 internal static class FileUtils {
  public static bool SafeDeleteFile(string path) {
   try {
    File.Delete(path);
    return true;
   } catch (Exception e) {
    Log.Error("FileUtils", "SafeDeleteFile exception: " + e.Message);
    return false;
   }
  }

  public static bool MoveFile(string fromFile, string toDir) {
   try {
    var fileName = Path.GetFileName(fromFile);
    var toFile = Path.Combine(toDir, fileName);
    File.Move(fromFile, toFile);
    return true;
   } catch (Exception e) {
    Log.Error("FileUtils", "MoveFile exception: " + e.Message);
    return false;
   }
  }

  public static void DeleteDirectory(string path) {
   var directory = new DirectoryInfo(path);
   foreach (var file in directory.GetFiles()) {
    file.Delete();
   }

   foreach (var subDirectory in directory.GetDirectories()) {
    DeleteDirectory(subDirectory.FullName);
   }

   Directory.Delete(path);
  }
 }
}
