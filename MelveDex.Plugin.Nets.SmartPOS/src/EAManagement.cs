using Android.Content;
using EU.Nets.Lab.Smartpos.Sdk.Payload;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.SmartPOS
{
    /// <summary>
    /// The plug-in's start, created by the host: it holds the host's services and makes the EFT and
    /// the terminal's printer service.
    /// </summary>
    public class EAManagement
    {
        private readonly ISettingsService settingsService;
        private readonly PrinterService printerService = new PrinterService();

        public EAManagement(ISettingsService settingsService, ILogService logService, Context appContext, bool signatureRequired)
        {
            this.settingsService = settingsService;
            PluginLogger.SetLogService(logService);
            AppContext = appContext;
            SignatureRequired = signatureRequired;
            EFT = new EFT(this);
        }

        public Context AppContext { get; }
        public bool SignatureRequired { get; }
        public EFT EFT { get; }
        public IReceiptPrinting PrinterService => printerService;

        public ISettingsService GetSettingsService()
        {
            return settingsService;
        }

        /// <summary>
        /// Prints the result's receipt on the terminal, headed COPY for a last-transaction query; no
        /// result prints nothing.
        /// </summary>
        public void PrintReceipt(IResultPayload result, bool lastTransaction)
        {
            if (result == null)
            {
                return;
            }
            var lines = ResponseHandler.ReceiptLines(result);
            if (lastTransaction)
            {
                lines.Insert(0, new ReceiptLine { Line = "COPY", TextWeight = TextWeight.Bold });
            }
            printerService.PrintAsync(lines).Wait();
        }
    }
}
