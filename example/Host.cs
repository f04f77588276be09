// The payment host's part: its settings and log services, and the Nets payment flow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Nets.SmartPOS;
using Stubs.Nets;

/// <summary>
/// Settings kept in memory for the plug-ins. A missing bool reads false, a missing string null and
/// a missing int 0, while a stored value that doesn't parse throws FormatException.
/// </summary>
public class HostSettings : ISettingsService
{
    public Dictionary<SettingType, string> Values { get; } = new Dictionary<SettingType, string>();

    public bool GetValueBool(SettingType setting) => Values.TryGetValue(setting, out var value) && bool.Parse(value);
    public string GetValueString(SettingType setting) => Values.GetValueOrDefault(setting);
    public int GetValueInt(SettingType setting) => int.Parse(Values.GetValueOrDefault(setting, "0"));
}

public class HostLog : ILogService
{
    /// <summary>
    /// Log lines go to standard error, which keeps standard output for the results the hosts print.
    /// </summary>
    public void Log(LoggingLevel level, string message) => Console.Error.WriteLine($"{level}: {message}");
}

public static class NetsHost
{
    /// <summary>
    /// Runs each of purchase AMOUNT, refund AMOUNT, void AMOUNT and last through the plug-in and the
    /// payment app, in order; --receipt prints the receipts on the terminal.
    /// </summary>
    public static int Run(List<string> commands)
    {
        var settings = new HostSettings();
        // Remove takes the first --receipt out of the list and returns whether it was there. The
        // setting so holds "True" or "False", which GetValueBool parses, and the loop never sees
        // the flag.
        settings.Values[SettingType.testAspireReceiptTerminal] = commands.Remove("--receipt").ToString();
        IEFT eft = new EAManagement(settings, new HostLog(), new Context(), false).EFT;
        var app = new PaymentApp();
        for (var i = 0; i < commands.Count; i++)
        {
            var command = commands[i];
            // Amount reads the entry after the command and moves i past it, with a dot as the
            // decimal mark. A missing entry throws ArgumentOutOfRangeException and a non-number
            // throws FormatException, and the catch below takes neither.
            decimal Amount() => decimal.Parse(commands[++i], CultureInfo.InvariantCulture);
            try
            {
                // Any other word, such as last, asks for the last transaction and takes no amount.
                // The initializers call Amount before reading i, so TransactionId holds the
                // amount's index: for purchase 10 refund 5 the ids are T1 and T3.
                var request = command switch
                {
                    "purchase" => eft.GetPurchaseInitiationService(new PurchaseRequest { Amount = Amount(), CurrencyCode = "EUR", TransactionId = $"T{i}" }, "Example", "example"),
                    "refund" => eft.GetRefundInitiationService(new RefundRequest { Amount = Amount(), CurrencyCode = "EUR", TransactionId = $"T{i}" }, "Example", "example"),
                    "void" => eft.GetVoidInitiationService(new VoidRequest { Amount = Amount(), CurrencyCode = "EUR", TransactionId = $"T{i}" }, "Example", "example"),
                    _ => eft.GetLastTransaction("Example", "example"),
                };
                var result = app.Handle((Intent)request, out var resultCode);
                Console.WriteLine(eft.ProcessResponse(new AndroidResponse { Intent = result, ResultCode = resultCode }));
            }
            catch (EngineException ex)
            {
                // A failed command is reported and the loop goes on with the next one; Run returns
                // 0 either way.
                Console.WriteLine($"{command}: {ex.Message}");
            }
        }
        return 0;
    }
}

public static class PointHost
{
    /// <summary>
    /// point HOST MAIN_PORT SECONDARY_PORT REQUEST.xml [--secondary] [--key BASE64]: sends the request
    /// through the plug-in and prints the reply.
    /// </summary>
    public static async System.Threading.Tasks.Task<int> Run(string[] args)
    {
        var settings = new HostSettings();
        settings.Values[SettingType.HostIp] = args[0];
        settings.Values[SettingType.PortNumber] = args[1];
        settings.Values[SettingType.SecondaryPortNumber] = args[2];
        settings.Values[SettingType.SocketTimeout] = "5";
        // --key takes the next argument as the Base64 symmetric key, which makes SendAsync
        // encrypt. Without it SymmetricKey stays null and the request goes plain. No MacLabel is
        // set, so no MAC elements are added.
        var key = Array.IndexOf(args, "--key");
        var point = new MelveDex.Plugin.Ixdara.Point.Standard.IxdaraPoint(settings, new HostLog()) { SymmetricKey = key >= 0 ? args[key + 1] : null };
        try
        {
            Console.WriteLine(await point.SendAsync(System.Xml.Linq.XDocument.Load(args[3]), args.Contains("--secondary")));
            return 0;
        }
        catch (MelveDex.Domain.ExternalAccessoryManagement.EAException ex)
        {
            // An EAException gives exit code 2; any other exception leaves Run unhandled.
            Console.WriteLine($"{ex.ErrorCode}: {ex.Message}");
            return 2;
        }
    }
}
