// Starts the Core API emulator, a stand-in for the real service and its token server.
using Microsoft.Extensions.Hosting;

var app = CoreApiEmulator.Emulator.Start();
System.Console.WriteLine("Core API emulator: API on http://localhost:3010, tokens on http://localhost:3020/token");
app.WaitForShutdown();
