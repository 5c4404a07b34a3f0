using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Utils;
using TeldaDor.ServicePart.Utils.Actor;
using TeldaDor.ServicePart.Utils.UploadHelper;

namespace TeldaDor.ServicePart.Monitor.Uploader {
 public class UploaderThreadSync : BaseActor {
   private static readonly int CmdStartUpload = CmdOffset + 1;

   private static readonly object SyncRoot = new object();

   private int _currentRetry;

   private UploadFileModel _currentUploadFile;

   private readonly CredentialsModel _credentials;

   private static volatile UploaderThreadSync _instance;

   public static UploaderThreadSync Instance {
    get {
     if (_instance == null)
      lock (SyncRoot) {
       if (_instance == null)
        _instance = new UploaderThreadSync();
      }

     return _instance;
    }
   }

   private readonly int UploadRetryCount = 3;

   private readonly LinkedList<UploadFileModel> _files =
    new LinkedList<UploadFileModel>();
   private readonly object _fileLock = new object();

   private UploaderThreadSync() {
    _credentials = Config.ServiceCredentials;
   }

   public bool AddFile(UploadFileModel file) {
    if (file == null) return false;

    if (!File.Exists(file.Path)) {
     return false;
    }

    lock (_fileLock) {
     if (_files.Contains(file))
      return false; // File already wating in queue
     _files.AddLast(file);
    }

    if (Instance != null) {
     SendEmptyMessage(CmdStartUpload);
    }

    return true;
   }


   private void UploadFile(UploadFileModel fileInfo) {
    var uploadUrl = Config.KkmData.MonitorUrl != null
     ? "https://" + Config.KkmData.MonitorUrl + "/mupload"
     : "https://api.uploads.example/mupload";
    var filePath = fileInfo.Path;
    var uploadFiles = new[] {
     new UploadFile(filePath, "binaryFile", "application/octet-stream")
    };
    var addition = new NameValueCollection();

    addition["type"] = fileInfo.GetUploadType();
    if (_credentials.Set) {
     addition["posid"] = _credentials.PosId;
    } else {
     addition["deviceId"] = Config.DeviceGuid;
    }

    try {
     HttpUploadHelper.Upload(
      uploadUrl,
      uploadFiles,
      addition);
    } finally {
     foreach (var file in uploadFiles)
      file.Dispose();
    }
   }

   private void Upload() {
    lock (_fileLock) {
     if (_files.Count == 0)
      return;
    }

    UploadFileModel file;

    lock (_fileLock) {
     file = _files.First.Value;
     _files.RemoveFirst();
    }

    _currentUploadFile = file;
    var failReasons = new List<string>();
    while (_currentRetry < UploadRetryCount) {
     bool success;
     try {
      UploadFile(file);
      success = true;
     } catch (Exception ex) {
      failReasons.Add(ex.Message);
      success = false;
     }

     if (!success) {
      _currentRetry++;
      if (_currentRetry == UploadRetryCount) {
       MonitoringManager.CurrentMonitoring.ReportUploadedResult(new UploadResultModel(false, _currentUploadFile,
        "3 upload attempts failed: " + string.Join(",", failReasons)));
       if (_currentUploadFile != null && _currentUploadFile.IsDelete)
        FileUtils.SafeDeleteFile(_currentUploadFile.Path);
       _currentUploadFile = null;

       _currentRetry = 0;
       return;
      }
     } else {
      MonitoringManager.CurrentMonitoring.ReportUploadedResult(new UploadResultModel(true, file, null));
      _currentRetry = 0;
      if (_currentUploadFile != null && _currentUploadFile.IsDelete)
       FileUtils.SafeDeleteFile(_currentUploadFile.Path);
      _currentUploadFile = null;
      break;
     }
    }

    SendEmptyMessage(CmdStartUpload);
   }

   public bool IsFileInUploadQueue(string path) {
    lock (_fileLock) {
     foreach (var uploadFileModel in _files) {
      if (path.Equals(uploadFileModel.Path))
       return true;
     }

     return false;
    }
   }

   protected override void OnStart() { }

   protected override void OnStop() { }

   protected override void OnMessage(Message msg) {
    if (msg.What == CmdStartUpload) {
     Upload();
    }
   }
 }

 public class UploadFileModel {
  public enum UploadType {
   Cheque = 0,
   Log,
   Photo,
   JsEventLog,
   Store,
   OtherFile
  }

  private readonly UploadType _type;

  public string Path { get; private set; }

  public bool IsDelete { get; private set; }

  public bool IsEventLog {
   get { return _type == UploadType.JsEventLog; }
  }

  public UploadFileModel(string path, UploadType type, bool isDelete) {
   Path = path;
   _type = type;
   IsDelete = isDelete;
  }

  public string GetUploadType() {
   if (_type == UploadType.Cheque)
    return "cheque";
   if (_type == UploadType.Log)
    return "logs";
   if (_type == UploadType.Photo)
    return "photos";
   if (_type == UploadType.JsEventLog)
    return "jseventlog";
   if (_type == UploadType.Store)
    return "store";
   if (_type == UploadType.OtherFile)
    return "otherfile";
   return "cheque";
  }
 }

 public class UploadResultModel {
  public bool Success { get; private set; }
  public UploadFileModel FileInfo { get; private set; }
  public object Addition { get; private set; }

  public UploadResultModel(bool success, UploadFileModel fileInfo, object addition) {
   Success = success;
   FileInfo = fileInfo;
   Addition = addition;
  }
 }
}
