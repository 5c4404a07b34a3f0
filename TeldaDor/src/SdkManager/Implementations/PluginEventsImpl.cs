/*
 * Accepts cheque and event notifications from plugins and hands them on to the service side. A
 * captured cheque is converted into the core normalized model and stamped with this POS's
 * configured id. It is then time-corrected when enabled, counted, and sent as a generic cheque
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Event;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Cheque.Sender;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Event;
using IPluginEvents = VelsaRo.SDK.IPluginEvents;

namespace TeldaDor.SdkManager.Implementations
{
	class PluginEventsImpl : IPluginEvents
	{
		public void ChequeCaptured(ChequeModel cheque)
		{
			List<CoreChequePositionsModel> positions = cheque.Positions.Select(pos => new CoreChequePositionsModel(pos.Name, pos.Count, pos.Total, pos.Discount, pos.Category)
			{
				Seller = pos.Seller,
				ExtId = pos.ExtId,
				Barcode = pos.Barcode
			}).ToList();

			// No marks are taken from the plugin cheque, so the normalized cheque always gets an
			// empty list.
			List<CoreMarkModel> marks = new List<CoreMarkModel>();

			List<CoreChequeAttributesModel> attributes = cheque.Attributes.Select(attr => new CoreChequeAttributesModel(attr.Name, attr.Value)).ToList();

			CoreNormalizedChequeModel normalizedCheque = new CoreNormalizedChequeModel(cheque.SynthPosExtId,
			   Config.ServiceCredentials.PosId,
			   cheque.Token,
			   cheque.Amount,
			   cheque.OrigTimestamp,
			   cheque.Currency,
			   cheque.Discount,
			   cheque.Cashier,
			   cheque.Payment,
			   cheque.ExtId,
			   positions, marks, attributes)
			{
				PosExtId = cheque.PosExtId,
				LocalTs = true
			};
			// The timestamp is set from the plugin cheque first, so the optional correction below
			// is added on top of it. The correction needs both a known POS profile and
			// TimeCorrection switched on.
			normalizedCheque.UpdateTimestamp(cheque.Timestamp);
			if (OtherDataModel.Instance.PosProfile != null)
			{
				if (Config.KkmData.TimeCorrection)
					normalizedCheque.UpdateTimestamp(normalizedCheque.Timestamp + OtherDataModel.Instance.PosProfile.Delta / 1000);

			}
			OtherDataModel.Instance.NotifyChequeCaptured(cheque.Amount);
			GenericChequeNotificationSender.SendChequeCaptured(new ExtendedGenericChequeModel(normalizedCheque));
		}

		public void RegisterEvent(EventModel e)
		{
			EventSenderThread.Instance.SendEvent(e);
		}
	}
}
