/*
 * Re-queues cheque files for sending. Each file is read as text and decoded with
 * DataContractSerializer, first as a CoreNormalizedChequeModel and, if that fails, as an
 * ExtendedGenericChequeModel. All decoded cheques then go to the shared ChunkedChequeSenderThread.
 * Normalized cheques are wrapped into the extended model, so the sender receives only that type. A
 * flag tells callers whether a resend pass is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using TeldaDor.Common;
using TeldaDor.ServicePart.Cheque.ChunkedSender;
using TeldaDor.ServicePart.Models.Cheque;

namespace TeldaDor.ServicePart.Monitor.Services.Subservices
{
    /// <summary>
    /// подсервис переотправки чеков под серверу
    /// </summary>
    class ResendChequesSubservice
    {
        /// <summary>
        /// индикатор запущено ли выполнение перепроводки
        /// </summary>
        private bool _resendInProgress = false;

        /// <summary>
        /// метод перепроводки чеков по переданному списку файлов ФН
        /// </summary>
        /// <param name="files">список файлов чеков</param>
        public void ResendCheques(List<string> files)
        {
            // The flag stays true from here until every decoded cheque has been queued.
            _resendInProgress = true;
            var normalized = new List<CoreNormalizedChequeModel>();
            var extended = new List<ExtendedGenericChequeModel>();
            // Every file is decoded before any is queued; unreadable or undecodable files are
            // logged and skipped without stopping the rest.
            foreach (var file in files)
            {
                string objectData = null;
                try
                {
                    objectData = File.ReadAllText(file);
                }
                catch (Exception ex)
                {
                    Log.Error(this, "Failed to read text from " + file + ", reason: " + ex.Message);
                    continue;
                }
                try
                {
                    normalized.Add(NormalizedFromString(objectData));
                }
                catch (Exception ex)
                {
                    // A file that is not a valid normalized cheque falls back to the extended
                    // format, and only when both fail is it dropped, with both reasons logged.
                    try
                    {
                        extended.Add(ExtendedFromString(objectData));
                    }
                    catch (Exception ex2)
                    {
                        Log.Error(this, "Failed to decode file " + file + " - " + ex.Message + " and " + ex2.Message);
                    }
                }
            }
            // The log gives counts per format; for example, 5 files with 1 unreadable, 2
            // normalized and 2 extended log "2 and 2".
            Log.Info(this, "Cheques readed: " + normalized.Count + " and " + extended.Count);
            foreach (var cheque in normalized)
            {
                // Normalized cheques are queued before extended ones, whatever their order in the
                // file list.
                ChunkedChequeSenderThread.Instance.Add(new ExtendedGenericChequeModel(cheque));
            }
            foreach (var cheque in extended)
            {
                ChunkedChequeSenderThread.Instance.Add(cheque);
            }
            Log.Info(this, "All cheques added to sender");

            _resendInProgress = false;
        }

        /// <summary>
        /// десериализация модели ФД 1.05
        /// </summary>
        /// <param name="objectData">текстовая строка с объектом</param>
        /// <returns>объект ФД</returns>
        private CoreNormalizedChequeModel NormalizedFromString(string objectData)
        {
            // The text is encoded as UTF-8 and the stream is rewound to 0 so that ReadObject
            // starts at the first byte; without the reset it would read from the end of the data.
            using (Stream stream = new MemoryStream())
            {
                byte[] data = Encoding.UTF8.GetBytes(objectData);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                DataContractSerializer ds = new DataContractSerializer(typeof(CoreNormalizedChequeModel));
                // A root element that does not match the contract makes ReadObject throw, and that
                // exception is what sends ResendCheques on to the extended format.
                return ds.ReadObject(stream) as CoreNormalizedChequeModel;
            }
        }

        /// <summary>
        /// десериализация модели ФФД 1.2
        /// </summary>
        /// <param name="objectData">текстовая строка с объектом</param>
        /// <returns>объект ФФД</returns>
        private ExtendedGenericChequeModel ExtendedFromString(string objectData)
        {
            using (Stream stream = new MemoryStream())
            {
                byte[] data = Encoding.UTF8.GetBytes(objectData);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                DataContractSerializer ds = new DataContractSerializer(typeof(ExtendedGenericChequeModel));
                return ds.ReadObject(stream) as ExtendedGenericChequeModel;
            }
        }

        /// <summary>
        /// проводка фискализаций
        /// </summary>
        public bool ResendInProgress
        {
            get { return _resendInProgress;}
        }
    }
}
