/*
 * Saves cheques on a dedicated thread, one file per cheque, in a directory named for today's date.
 * StoreCheque only enqueues. Each run takes one cheque, blocking until one arrives, and writes it
 * as DataContract XML. It then deletes dated directories outside the retention window. The
 * instance is a lazily created singleton.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using TeldaDor.Common;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Utils;
using System;
using System.Collections.Generic;

namespace TeldaDor.ServicePart.Cheque.Saver
{
	public class ChequeSaver:BaseThread
	{
		private static readonly String TAG = "ChequeSaver";
		private static readonly object SyncRoot = new object();
		private static volatile ChequeSaver _instance;

		private readonly BlockingCollection<ExtendedGenericChequeModel> _cheques;

		public static ChequeSaver Instance
		{
			get
			{
				// Double-checked locking: the volatile field lets the unlocked first check see a
				// fully built instance.
				if (_instance == null)
				{
					lock (SyncRoot)
					{
						if (_instance == null)
							_instance = new ChequeSaver();
					}
				}

				return _instance;
			}
		}

		private ChequeSaver()
		{
			_cheques = new BlockingCollection<ExtendedGenericChequeModel>();
		}

		protected override void OnThreadStart()
		{
            Log.Info(this, "ChequeSaver thread started");
		}

		protected override void OnThreadStop()
		{
		}

		protected override void OnThreadRun()
		{			
			 // Take blocks, so each run handles exactly one cheque.
			 ExtendedGenericChequeModel cheque = _cheques.Take();
			StoreChequeInternal(cheque);
		}

		// Going deep for race-condition detected!	
		// 06.07.2016 синхронизированное сохранение файлов чеков - blocking collection не помог
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void StoreCheque(ExtendedGenericChequeModel cheque)
		{
			_cheques.Add(cheque);
		}

		private static void StoreChequeInternal(ExtendedGenericChequeModel cheque)
		{
			String chequesDirName = ChequeSaverCommon.GetChequesDirName();
			// If today's directory can't be created, the cheque is dropped and no cleanup runs.
			if(!ChequeSaverCommon.CheckChequesDir(chequesDirName))
			{
				return; 
			}

			// The file is named after the normalized number when there is one, else after Id, so a
			// second cheque with the same name on the same day overwrites the first.
			String chequeId = cheque.CoreNormalizedModel != null ? cheque.CoreNormalizedModel.Number : cheque.Id;
			chequeId += ".chq";
			String file = Path.Combine(chequesDirName, chequeId);

			try
			{
				File.WriteAllBytes(file, SerializeCheque(cheque));
				Log.Info(TAG, "Cheque saved");
			}
			catch(Exception e)
			{
                // A failed write is only logged; the cleanup below still runs.
                Log.Error(TAG, "Failed to save cheque: " + file + ", reason: " + e.Message);
			}

			// remove old directories
			RemoveOldDirectories();
		}

		private static byte[] SerializeCheque(ExtendedGenericChequeModel model)
		{
			// Only the normalized model is written when it exists; otherwise the whole extended
			// model is written.
			bool normMode = model.CoreNormalizedModel != null;

			if(normMode)
			{
				DataContractSerializer ser =
					new DataContractSerializer(typeof(CoreNormalizedChequeModel));
				using(MemoryStream stream = new MemoryStream())
				{
					ser.WriteObject(stream, model.CoreNormalizedModel);
					return stream.ToArray();
				}
			}
			else
			{
				DataContractSerializer ser =
					new DataContractSerializer(typeof(ExtendedGenericChequeModel));
				using(MemoryStream stream = new MemoryStream())
				{
					ser.WriteObject(stream, model);
					return stream.ToArray();
				}
			}
		}

		private static void RemoveOldDirectories()
		{
			// to delete filenames
			DateTime firstToLeave = DateTime.Now.AddDays(-30.0);
			DateTime lastToLeave = DateTime.Now;

			// all dir names to leave 
			List<String> okToLeaveDirNames = new List<String>();

			// store type directory name
			okToLeaveDirNames.Add(OriginalFileBackuper.OriginalFilesDirname);

			// date directories
			for(DateTime d = firstToLeave; d <= lastToLeave; d = d.AddDays(1.0))
			{
				// This keeps 31 dated names: from 30 days ago through today, since d reaches
				// exactly now after 30 steps.
				okToLeaveDirNames.Add(d.ToString(ChequeSaverCommon.DIRNAME_TEMPLATE));
			}

			// dirs to check
			List<String> dirs =
				new List<String>(Directory.GetDirectories(ChequeSaverCommon.STOREDIR));

			foreach(String dirPath in dirs)
			{
				String dirName = Path.GetFileName(dirPath);
				// Names are compared exactly, so every directory not in the list is deleted,
				// including names not shaped like a date; the ofiles backup directory is kept.
				bool mustLeaveIt = okToLeaveDirNames.Contains(dirName);

				if(mustLeaveIt)
				{
					continue;
				}

				Log.Info(TAG, "Found directory for deletion: " + dirPath);

				try
				{
					String absDirPath = Path.Combine(ChequeSaverCommon.STOREDIR, dirPath);
					FileUtils.DeleteDirectory(absDirPath);
					Log.Info(TAG, "Deleted successfully");
				}
				catch(Exception e)
				{
					Log.Error(TAG, "Exception while deletion: " + e.Message);
				}
			}
		}

		public static String GetTodayDirName()
		{
			return DateTime.Now.ToString(ChequeSaverCommon.DIRNAME_TEMPLATE);
		}
	}
}
