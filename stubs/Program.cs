// Starts the server and device stand-ins by name: dotnet run --project stubs -- NAME ...
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("usage: dotnet run --project stubs -- NAME ...");
        return 1;
    }
}
