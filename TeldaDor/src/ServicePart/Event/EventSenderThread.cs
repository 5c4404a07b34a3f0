using System;
using System.IO;
using System.Linq;
using TeldaDor.ServicePart.Utils;
using VelsaRo.SDK.Event;
using VelsaRo.SDK.Kpi;

namespace TeldaDor.ServicePart.Event
{
    /// <summary>
    /// Thread for queuing and sending events to server
    /// </summary>
    public class EventSenderThread : BaseThread
    {
        /// <summary>
        /// Tag stored in each queue record so the reader knows which protobuf type to deserialize.
        /// Changing either value orphans records already on disk.
        /// </summary>
        public const ushort EventRecordType = 1000;
        public const ushort KpiValuesRecordType = 1001;
        private const int DataWaitTimeout = 500;

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Set by the constructor, so the most recently constructed thread becomes the instance.
        /// </summary>
        private static volatile EventSenderThread _instance;
        private LogQueueLib.LogQueue _queue;
        private readonly string _baseDirectory;
        private object _currentObject;
        private readonly Func<EventModel, bool> _eventSendAction;
        private readonly Func<System.Collections.Generic.List<KpiValueModel>, bool> _kpiValuesSendAction;
        private readonly RequestIntervalCounter _intervalCounter;

        public static EventSenderThread Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    // Reading Instance restarts a stopped sender, so after Stop any later access
                    // brings the thread back.
                    if (_instance != null && !_instance.IsRunning())
                        _instance.Start(true);
                    return _instance;
                }
            }
        }

        public static void Stop(bool block = false, int timeout = -1)
        {
            lock (SyncRoot)
            {
                if (_instance == null || !_instance.IsRunning())
                    return;

                _instance.StopThread(block, timeout);
            }
        }

        public EventSenderThread(string baseDirectory, Func<EventModel, bool> eventSendAction = null, Func<System.Collections.Generic.List<KpiValueModel>, bool> kpiValuesSendAction = null)
        {
            _baseDirectory = baseDirectory;
            _instance = this;
            _eventSendAction = eventSendAction ?? DefaultEventSendAction;
            _kpiValuesSendAction = kpiValuesSendAction ?? DefaultKpiValuesSendAction;
            // Backoff steps in milliseconds between send attempts; the counter moves along this
            // list on failures and back on success.
            _intervalCounter = new RequestIntervalCounter(new System.Collections.Generic.List<ulong> {0, 200, 500, 1000, 5000, 30000, 60000}, 100);
        }

        protected override void OnThreadStart()
        {
            Common.Log.Info(this, "Starting EventSenderThread");

            if (_queue == null)
            {
                // Queue files live under the base directory; 10 and 1048576 are passed as the
                // queue's sizing arguments.
                _queue = new LogQueueLib.LogQueue(_baseDirectory, 10, 1048576);
            }
        }

        protected override void OnThreadRun()
        {
            // ждём загрузку профиля, без этого сообщения не будут никуда отправляться
            if (!(Common.Configuration.OtherDataModel.Instance.PosProfile.State == ServicePart.Models.Server.PosProfileResponseModel.ProfileState.Loaded))
            {
                // Nothing is read from the queue until the profile is loaded, so records keep
                // accumulating on disk meanwhile.
                Sleep(DataWaitTimeout);
            }
            else if (_currentObject==null)
            {
                // нет сообщения - пытаемся взять и отправить
                _queue.WaitForData(DataWaitTimeout);
                // One record at a time, so a failed send blocks only that record and ordering is
                // preserved.
                var records = _queue.ReadAtMostN(1);
                if (records!=null && records.Count>0)
                {
                    var queueRecordModel = records.First();
                    switch (queueRecordModel.DataType)
                    {
                        case EventRecordType:
                            _currentObject = FormatUtils.DeserializeProtobuf<EventModel>(records.First().Data);
                            break;
                        case KpiValuesRecordType:
                            _currentObject = FormatUtils.DeserializeProtobuf<System.Collections.Generic.List<KpiValueModel>>(records.First().Data);
                            break;
                        default:
                            // An unknown type leaves _currentObject null and nothing is committed,
                            // so the same record is read again on the next pass.
                            Common.Log.Error(this, $"Unknown record type in the queue: {queueRecordModel.DataType}");
                            break;
                    }
                }
            }
            else
            {
                // моему отдельному потоку и помирать и дожидатся выполнения запроса
                if (!_intervalCounter.RequestAllowed())
                {
                    // During backoff the record stays in memory and is retried on a later pass
                    // rather than reread from disk.
                    _intervalCounter.WaitIfNeed();
                    return;
                }

                // начинаем отправлять
                Func<bool> sendMethod = null;
                var currentType = _currentObject.GetType();
                if (currentType==typeof(EventModel))
                {
                    // The lambda captures the field, so it sends whatever _currentObject holds
                    // when invoked.
                    sendMethod = () => _eventSendAction.Invoke((EventModel) _currentObject);
                }
                else if (currentType==typeof(System.Collections.Generic.List<KpiValueModel>))
                {
                    sendMethod = () => _kpiValuesSendAction.Invoke((System.Collections.Generic.List<KpiValueModel>) _currentObject);
                }
                else
                {
                    // An unexpected object is never sent or committed, and each retry only logs
                    // and reports a failure.
                    sendMethod = () =>
                    {
                        Common.Log.Error(this, $"Unknow record type: {_currentObject.GetType().FullName}");
                        return false;
                    };
                }

                if (sendMethod())
                {
                    _currentObject = null;
                    // Commit only after a successful send; a crash before this line resends the
                    // record, so delivery is at least once.
                    _queue.CommitConsumed();
                    _intervalCounter.ReportRequestResult(true);
                }
                else
                {
                    _intervalCounter.ReportRequestResult(false);
                }
            }
        }

        private bool DefaultEventSendAction(EventModel em)
        {
            var req = new Interactions.WWW.RegisterEventWwwRequest(em);
            var res = req.Execute();
            // Any nonzero Error, including network and parse codes, counts as a failed send and
            // triggers a retry.
            if (res.Error == Interactions.WWW.WwwRequestErrorType.OK)
                return true;
            return false;
        }

        private bool DefaultKpiValuesSendAction(System.Collections.Generic.List<KpiValueModel> kpiValues)
        {
            var req = new Interactions.WWW.KpiSetValuesRequest(kpiValues);
            var res = req.Execute();
            if (res.Error == Interactions.WWW.WwwRequestErrorType.OK)
                return true;
            return false;
        }

        protected override void OnThreadStop()
        {
            Common.Log.Info(this, "Stopping EventSenderThread");
            if (_queue!=null)
            {
                // The field is cleared before Dispose so other callers see null instead of a
                // disposed queue.
                var queue = _queue;
                _queue = null;
                queue.Dispose();
            }
        }

        /// <summary>
        ///     Сохраняет событие в файлы очереди
        /// </summary>
        /// <param name="em">модель события</param>
        public void SendEvent(EventModel em)
        {
            var rm = new LogQueueLib.Models.Record(EventRecordType, FormatUtils.SerializeProtobuf(em));
            // Throws if the thread has not started yet or has stopped, because _queue is null
            // then; IO errors are not caught here.
            _queue.Write(rm);
        }

        /// <summary>
        ///     Сохраняет события КПИ в файлы очереди
        /// </summary>
        /// <param name="kpiValueModels">модели событий</param>
        public bool SetKpiValues(System.Collections.Generic.List<KpiValueModel> kpiValueModels)
        {
            var rm = new LogQueueLib.Models.Record(KpiValuesRecordType, FormatUtils.SerializeProtobuf(kpiValueModels));
            try
            {
                // Only IOException is turned into false; any other exception reaches the caller.
                _queue.Write(rm);
            }
            catch (IOException e)
            {
                Common.Log.Error(this, $"Cannot write KpiValues to the queue: {e.Message}");
                return false;
            }

            return true;
        }
    }
}
