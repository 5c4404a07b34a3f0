/*
 * Hosts the program as a Windows service. Main runs one VelsaRoService, whose constructor exits
 * early when the update mutex exists. Otherwise it installs the three platform implementations
 * into InterfaceManager before OnStart creates and starts the worker Service. ProjectInstaller
 * registers the service to run as LocalSystem with manual start.
 */
using TeldaDor;
using VelsaRoService.Implementations;
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;

namespace VelsaRoService
{
    public class VelsaRoService : ServiceBase
    {
        private IContainer components = null;

        public VelsaRoService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            PrepareEnvironment();

            // Checked before InterfaceManager is populated, so an update in progress ends the
            // process with code 0 before anything is wired.
            if (IsWatcherUpdating())
            {
                Environment.Exit(0);
            }

            InterfaceManager.Core = new PlatformCoreImpl();
            InterfaceManager.DataExchanger = new DataExchangerImpl();
            InterfaceManager.GuiCreator = new GuiCreatorImpl();

        }

        private void PrepareEnvironment()
        {
        }

        /// <summary>
        /// Treats the named mutex as a signal. Only its absence (WaitHandleCannotBeOpenedException)
        /// returns false; finding it, being denied access to it, or any other failure all count as
        /// updating.
        /// </summary>
        private static bool IsWatcherUpdating()
        {
            try
            {
                string mutexName = "Local\\SuiteUpdateDownloading";
                Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Static so OnStop can reach the instance created in OnStart; it stays null if OnStart
        /// never ran, which the check in OnStop covers.
        /// </summary>
        private static Service _service;

        protected override void OnStart(string[] args)
        {
            _service = new Service();
            _service.Start();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_service != null) _service.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "VelsaRoService";
        }
    }

    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new VelsaRoService() });
            // Run returns once the service has stopped; threads that nothing stops (profile
            // updater, cheque saver) must not keep the process alive.
            Environment.Exit(0);
        }
    }

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private IContainer components = null;
        public ProjectInstaller()
        {
            InitializeComponent();
            // Beside the designer-created process installer, this service installer with its own
            // LocalSystem parent sets the service name, matching ServiceName in the service class,
            // and a manual start type.
            Installers.Add(new ServiceInstaller
            {
                Description = "Mirilor Suite Service",
                Parent = new ServiceProcessInstaller
                {
                    Account = ServiceAccount.LocalSystem,
                },
                ServiceName = "VelsaRoService",
                StartType = ServiceStartMode.Manual,
            });
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;
            serviceProcessInstaller1.AfterInstall += new InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
            Installers.AddRange(new Installer[] {
            serviceProcessInstaller1});
        }
    }
}
