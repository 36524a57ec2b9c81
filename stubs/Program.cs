/*
 * Starts the stubs, then waits for shutdown.
 */
using Stubs;

await using var server = await StubServer.StartAsync(5100, 11311, args, 5101);
Console.WriteLine($"stubs: {server.BaseAddress} and {server.HttpsBaseAddress}, cache tcp 127.0.0.1:{server.CachePort}");
await server.App.WaitForShutdownAsync();
