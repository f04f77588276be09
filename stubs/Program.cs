// Starts the server and device stand-ins by name: dotnet run --project stubs -- NAME ...
using System;
using System.Linq;
using System.Threading;
using Stubs.Servers;

public static class Program
{
    public static int Main(string[] args)
    {
        var options = args.Where(a => a.StartsWith("--")).ToList();
        var values = args.Where((a, i) => !a.StartsWith("--") && (i == 0 || args[i - 1] != "--key")).ToList();
        int Port(int index) => values.Count > index ? int.Parse(values[index]) : 0;
        switch (values.FirstOrDefault())
        {
            case "printer":
                var printer = new PrinterDevice(Port(1), Console.Out)
                {
                    Language = options.Contains("--line-print") || options.Contains("--no-switch") ? "line_print" : "zpl",
                    SwitchesToZpl = !options.Contains("--no-switch"),
                    Ready = !options.Contains("--not-ready"),
                };
                Console.WriteLine($"printer listening on 127.0.0.1:{printer.Port}");
                break;
            case "backoffice":
                var service = new BackOfficeService(Port(1), values.Count > 2 ? values[2] : BackOfficeService.DefaultDataFile);
                Console.WriteLine($"back-office service listening on {service.Url}");
                break;
            case "point":
                var key = Array.IndexOf(args, "--key") is var k && k >= 0 ? args[k + 1] : null;
                var terminal = new PointTerminal(Port(1), Port(2), key) { Output = Console.Out };
                Console.WriteLine($"point terminal listening on 127.0.0.1:{terminal.MainPort} (main) and 127.0.0.1:{terminal.SecondaryPort} (secondary)");
                break;
            default:
                Console.Error.WriteLine("usage: dotnet run --project stubs -- printer [PORT] [--line-print] [--no-switch] [--not-ready]\n" +
                    "       dotnet run --project stubs -- backoffice [PORT] [DATA.json]\n" +
                    "       dotnet run --project stubs -- point [MAIN_PORT] [SECONDARY_PORT] [--key BASE64]");
                return 1;
        }
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
