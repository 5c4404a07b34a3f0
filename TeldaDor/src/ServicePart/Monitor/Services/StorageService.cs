using TeldaDor.Common;
using TeldaDor.ServicePart.Monitor.Services.Subservices;
using TeldaDor.ServicePart.Utils.Actor;
using System.Collections.Generic;

namespace TeldaDor.ServicePart.Monitor.Services
{
    /// <summary>
    /// actor для различных работ с хранилищем
    /// - создание архива логов
    /// - создание архива хранилища
    /// - перепроводка фискализаций
    /// </summary>
    internal class StorageService : BaseActor
    {
        /// <summary>
        /// Command codes are offset by CmdOffset from BaseActor so they do not clash with the base
        /// class's own message codes.
        /// </summary>
        private static readonly int CmdMakeJsLog = 1 + CmdOffset;               //создание архива событий JS
        private static readonly int CmdDeleteJsArchiveFile = 2 + CmdOffset;     //удаление архива событий JS
        private static readonly int CmdMakeAppLog = 3 + CmdOffset;              //создание архива логов приложения
        private static readonly int CmdArchiveStore = 4 + CmdOffset;            //создание архива хранилища
        private static readonly int CmdResendCheques = 5 + CmdOffset;           //перепроводка фискализации
        private static readonly int CmdSendOtherFile = 6 + CmdOffset;           //отправка других файлов

        /// <summary>
        /// объект синхронизации создания объекта-single
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// ссылка на синглтон
        /// </summary>
        private static volatile StorageService _instance;
        /// <summary>
        /// объект подсервиса записи событий JS
        /// </summary>
        private JsEventLogSubservice _jsEventLogSubservice;
        /// <summary>
        /// подсервис работы с логами приложения
        /// </summary>
        private LoggerSubservice _loggerSubservice;
        /// <summary>
        /// объект подсервиса работы с хранилищем
        /// </summary>
        private StoreSubservice _storeSubservice;
        /// <summary>
        /// объект подсервиса перепроводки файлов фискализации
        /// </summary>
        private ResendChequesSubservice _resendChequesSubservice;
        /// <summary>
        /// подсервис других файлов (обновления с облака)
        /// </summary>
        private OtherFileSubservice _otherFileSubservice;

        /// <summary>
        /// свойство определения объекта-синглтона
        /// </summary>
        public static StorageService Instance
        {
            // Double-checked locking; the volatile field keeps other threads from seeing a
            // half-built instance.
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new StorageService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// переопределение старта
        /// </summary>
        protected override void OnStart()
        {
            // The subservices are created in OnStart, not in the constructor, so the static
            // In-progress checks before start would hit a null subservice.
            _jsEventLogSubservice = new JsEventLogSubservice();
            _loggerSubservice = new LoggerSubservice();
            _storeSubservice = new StoreSubservice();
            _resendChequesSubservice = new ResendChequesSubservice();
            _otherFileSubservice = new OtherFileSubservice();
            Log.Info(this, "StorageService started");
        }

        /// <summary>
        /// переопределение обработки остановки работы - отправки сообщений после останова
        /// </summary>
        protected override void OnStop()
        {

        }

        /// <summary>
        /// обработка сообщений
        /// </summary>
        /// <param name="msg">сообщение на обработку</param>
        protected override void OnMessage(Message msg)
        {
            if (msg.What == CmdMakeJsLog)
            {
                // ClearMessages drops pending messages of the same kind so that repeated requests
                // collapse into one run; resend and other-file messages do not clear the queue.
                ClearMessages();
                _jsEventLogSubservice.MakeLog();
            }
            else if(msg.What == CmdDeleteJsArchiveFile)
            {
                ClearMessages();
                _jsEventLogSubservice.DeleteArchiveFile();
            }
            else if (msg.What == CmdMakeAppLog)
            {
                ClearMessages();
                // The casts assume the public wrappers below built the message; any other Obj type
                // throws here.
                var param = (LoggerSubservice.MakeLogParams)msg.Obj;
                _loggerSubservice.MakeLog(param);
            }
            else if(msg.What == CmdArchiveStore)
            {
                ClearMessages();
                var todayOnly = (bool)msg.Obj;
                _storeSubservice.ArchiveStore(todayOnly);
            }
            else if(msg.What == CmdResendCheques)
            {
                // Resend does not clear the queue, so every list of files queued for resending is
                // processed.
                _resendChequesSubservice.ResendCheques((List<string>)msg.Obj);
            }
            else if(msg.What == CmdSendOtherFile)
            {
                _otherFileSubservice.PrepareFile((string)msg.Obj);
            }
        }

        /// <summary>
        /// запуск создания архива событий JS
        /// </summary>
        public static void MakeJsLog()
        {
            // The Instance getter always creates an instance, so this null check never fails.
            if (Instance != null)
                Instance.SendEmptyMessage(CmdMakeJsLog);
        }

        /// <summary>
        /// удаление архива событий JS
        /// </summary>
        public static void DeleteJsLogArchiveFile()
        {
            if (Instance != null)
                Instance.SendEmptyMessage(CmdDeleteJsArchiveFile);
        }

        /// <summary>
        /// запущена ли работа с архивом JS?
        /// </summary>
        public static bool IsJsLoggingInProgress()
        {
            // Reads a flag that the actor thread sets; the answer can be stale by the time the
            // caller uses it.
            return Instance != null && Instance._jsEventLogSubservice.LoggingInProgress;
        }

        /// <summary>
        /// запуск создания архива логов приложения
        /// </summary>
        /// <param name="todayOnly">true, если только за сегодня</param>
        /// <param name="iiko">true, если включая логи iiko</param>
        public static void MakeAppLog(bool todayOnly, bool iiko)
        {
            if(Instance != null)
                Instance.SendMessage(new Message(CmdMakeAppLog, new LoggerSubservice.MakeLogParams() { IncludeIiko = iiko, TodayOnlyLogs = todayOnly }));
        }

        /// <summary>
        /// запущен ли архив логов приложения
        /// </summary>
        public static bool IsAppLoggingInProgress()
        {
            return Instance != null && Instance._loggerSubservice.LoggingInProgress;
        }

        /// <summary>
        /// запуск создания архива хранилища
        /// </summary>
        /// <param name="todayOnly">только за сегодня? true - только за сегодня</param>
        public static void ArchiveStore(bool todayOnly)
        {
            if(Instance != null)
                Instance.SendMessage(new Message(CmdArchiveStore, todayOnly));
        }

        /// <summary>
        /// запущен ли архив хранилища?
        /// </summary>
        public static bool IsStoreArchivingInProgress()
        {
            return Instance != null && Instance._storeSubservice.ArchivingInProgress;
        }

        /// <summary>
        /// перепроводка фискализаций
        /// </summary>
        /// <param name="files">список файлов перепроводки</param>
        public static void ResendCheques(List<string> files)
        {
            if (Instance != null)
                Instance.SendMessage(new Message(CmdResendCheques, files));
        }

        /// <summary>
        /// Идёт ли перепроводка кассовых файлов?
        /// </summary>
        public static bool IsResendInProgress()
        {
            return Instance != null && Instance._resendChequesSubservice.ResendInProgress;
        }

        /// <summary>
        /// добавление нового общего файла на отправку
        /// </summary>
        /// <param name="file">путь к файлу</param>
        public static void SendOtherFile(string file)
        {
            if (Instance != null)
                Instance.SendMessage(new Message(CmdSendOtherFile, file));
        }

        /// <summary>
        /// индикатор того, что в настоящее время идёт обработка файла
        /// </summary>
        public static bool IsOtherFileInProgress()
        {
            return Instance != null && Instance._otherFileSubservice.PrepareInProgress;
        }
    }
}
