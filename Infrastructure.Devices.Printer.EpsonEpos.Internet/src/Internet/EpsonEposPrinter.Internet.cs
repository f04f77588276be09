using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Infrastructure.Devices.Printer.Base;

namespace Infrastructure.Devices.Printer.EpsonEpos.Internet
{
    public class Printer : EposPrinter
    {
        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Internet;

        public Printer(Context context, PrinterModels printerModel, PrinterLanguages printerLanguages) :
            base(context, printerModel, printerLanguages)
        {
        }

        public override Task<bool> Connect(string connectionString)
        {
            // The base call's returned task is neither awaited nor checked.
            base.Connect(connectionString);
            try
            {
                // The address gets a "TCP:" prefix, so pass a bare address. The SDK's default
                // timeout is passed straight to it.
                printer.Connect("TCP:" + connectionString, Epson.Epos2.Printer.ParamDefault);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // Any failure, including a bad address, yields false instead of throwing.
                return Task.FromResult(false);
            }
        }
    }
}
