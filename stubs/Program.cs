using Stubs;

await using var server = await StubServer.StartAsync(5100, 11311, args);
Console.WriteLine($"stubs: {server.BaseAddress}, cache tcp 127.0.0.1:{server.CachePort}");
await server.App.WaitForShutdownAsync();
