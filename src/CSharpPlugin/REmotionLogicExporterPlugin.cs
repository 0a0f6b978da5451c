using System;
using Altium;
using DXP;
using Pads.Logic.Exporter;

namespace CSharpPlugin
{
    /// <summary>
    /// This class is used when calling OnInvokePluginFactory and is declared as a ClassInterfaceType.None.
    /// This ensures that PluginFactory is only visible as IPluginFactory.  This removes any incompatibility
    /// issues between versions of PluginFactory or new members added or removed to it.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class PluginFactory : IPluginFactory
    {
        /// <summary>
        /// Returns a new server module named "Pads.Logic.Exporter" for the host client on each
        /// call.
        /// </summary>
        public object InvokePluginFactory(DXP.IClient argClient)
        {
            return new CPadsLogicExporterServerModule(argClient, "Pads.Logic.Exporter");
        }
    }

    /// <summary>
    /// This class main function is to control commands for the plugin.
    /// The ServerModule handles registration of commands and initialize command procedures. 
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    public class CPadsLogicExporterServerModule : DXP.ServerModule, IDisposable
    {
        private Commands com;
        private bool disposed = false;

        public CPadsLogicExporterServerModule(DXP.IClient argClient, String argName)
            : base(argClient, argName)
        {
        }

        protected override void ReceiveNotificationImpl(INotification argNotification)
        {
            if (argNotification == null) return;

            // Only the shutdown notification is handled, and its type is matched
            // case-insensitively. Every other notification is ignored.
            if (argNotification.GetNotificationType().Equals("altium.dxp.shutdown", StringComparison.OrdinalIgnoreCase))
            {
                Dispose(true);
                return;
            }
        }

        /// <summary>
        /// The disposed flag is set only after com has been disposed. A call made before
        /// InitializeCommands therefore leaves it false, so a later call still disposes com.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (com != null)
                    {
                        com.Dispose();
                        disposed = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void InitializeCommands()
        {
            // com must exist before the command is registered, because DoExportProject
            // dereferences it.
            com = new Commands();
            CommandLauncher.RegisterCommand("ExportProjectToFile", new CommandProc(this.DoExportProject), null);
        }

        protected override IServerDocument NewDocumentInstance(String argKind, String argFileName)
        {
            return null;
        }

        private void FinishMessage(String argParameters)
        {
            //if Silent 
            String silentText = String.Empty;
            // Any non-empty SILENT parameter suppresses the completion message box.
            DXP.Utils.GetParamterValue(argParameters, "SILENT", ref silentText);

            if (silentText == String.Empty) DXP.Utils.ShowInfo("Export done!", "");
        }

        private void DoExportProject(IServerDocumentView argView, ref String argParameters)
        {
            try
            {
                // The completion message appears only when the export reports success. Any
                // exception becomes a single generic error box.
                if (com.DoExportProject(argView, argParameters)) FinishMessage(argParameters);
            }
            catch
            {
                DXP.Utils.ShowError("Errors during export!. Not exported!", "");
            }
        }
    }//class
}//namespace
