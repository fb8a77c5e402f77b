// Stand-in for the application server: dotnet run -- PORT USER PASSWORD DATABASE [IDLE_SECONDS]
using System;
using System.Threading;
using KNmAntigServer;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: KNmAntigServer PORT USER PASSWORD DATABASE [IDLE_SECONDS]");
    return 2;
}
var idle = TimeSpan.FromSeconds(args.Length > 4 ? int.Parse(args[4]) : 600);
using var host = new KNmAntigHost(int.Parse(args[0]), args[1], args[2], args[3], idle, Console.Out);
Console.WriteLine($"listening on 127.0.0.1:{host.Port}");
Thread.Sleep(Timeout.Infinite);
return 0;
