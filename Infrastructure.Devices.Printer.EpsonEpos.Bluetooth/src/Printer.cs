using System;
using System.Threading.Tasks;
using Android.Content;
using Infrastructure.Devices.Printer.Base;

namespace Infrastructure.Devices.Printer.EpsonEpos.Bluetooth
{
    public class Printer : EposPrinter
    {
        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Bluetooth;

        public Printer(Context context, PrinterModels printerModel, PrinterLanguages printerLanguages) : base(context, printerModel, printerLanguages)
        {

        }

        public override Task<bool> Connect(string connectionString)
        {
            // Runs the shared base setup first; its returned task is not awaited, so its outcome
            // does not affect the result here.
            base.Connect(connectionString);

            try
            {
                // The address gets a "BT:" prefix to mark a Bluetooth target; the SDK's default
                // is passed as the timeout argument.
                printer.Connect("BT:" + connectionString, Epson.Epos2.Printer.ParamDefault);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // Any connection exception is turned into false, so callers never see it thrown.
                return Task.FromResult(false);
            }
        }
    }
}
