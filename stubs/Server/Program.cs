// Stand-in for the app's back-end server: starts ServerStub on 127.0.0.1 at the port of SERVER_URL.
using System;

var url = new Uri(Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://localhost:5080");
var app = Server.ServerStub.Build(url.Port);
Console.WriteLine($"Server stand-in listening on http://127.0.0.1:{url.Port}");
app.Run();
