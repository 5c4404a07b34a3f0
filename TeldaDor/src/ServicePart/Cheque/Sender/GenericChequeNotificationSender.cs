/*
 * Keeps a process-wide list of parsed-cheque listeners. Each captured cheque has its timestamp
 * shifted by the POS profile delta and is then passed to all of them.
 */
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Models.Cheque;
using System.Collections.Concurrent;

namespace TeldaDor.ServicePart.Cheque.Sender
{
	public class GenericChequeNotificationSender
	{
		private static readonly object SyncRoot = new object();
		private static volatile GenericChequeNotificationSender _instance;

		private readonly BlockingCollection<OnGenericChequeParsedListener> _listeners =
			new BlockingCollection<OnGenericChequeParsedListener>();

		public static void AddChequeParsedListener(OnGenericChequeParsedListener listener)
		{
			if(listener != null)
				Instance._listeners.Add(listener);
		}

		private static GenericChequeNotificationSender Instance
		{
			get
			{
				if(_instance == null)
				{
					lock(SyncRoot)
					{
						if(_instance == null)
							_instance = new GenericChequeNotificationSender();
					}
				}

				return _instance;
			}
		}

		public static void SendChequeCaptured(ExtendedGenericChequeModel cm)
		{
			if(OtherDataModel.Instance.PosProfile != null)
			{
				// Delta counts thousandths of a Ts unit: Ts 100 with Delta 2000 gives 102.
				cm.Ts = (cm.Ts * 1000 + OtherDataModel.Instance.PosProfile.Delta) / 1000;
				cm.DeltaWasAdded = true;
			}

			// Listeners run in order on the caller's thread; an exception from one stops the rest.
			foreach(OnGenericChequeParsedListener listener in Instance._listeners)
			{
				if(listener != null)
					listener(cm);
			}
		}
	}
}
