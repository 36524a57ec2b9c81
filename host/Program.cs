// The back end's start: creates the libraries' real classes through their own AddX/UseX extension methods.
var builder = WebApplication.CreateBuilder(args);

var app = builder.Build();

app.MapGet("/", () => "BackEnd.Host");

app.Run();
