// Stand-in for the access-control (door lock) server the client in SE_Visit.SALTO talks to: console start.
// Usage: SaltoServer [port, default 7700] [users.xml: <users><prs><pcodpers>..</pcodpers>..</prs>..</users>]
using SyveTor.Stubs;

var server = new SaltoServer();
if (args.Length > 1)
    server.Load(args[1]);
server.Start(args.Length > 0 ? int.Parse(args[0]) : 7700);
Console.WriteLine($"Access-control server stand-in on 127.0.0.1:{server.Port} with {server.Users.Count} users. Ctrl+C stops it.");
Thread.Sleep(Timeout.Infinite);
