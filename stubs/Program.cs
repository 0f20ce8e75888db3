// Starts every stand-in of the outside servers in one process:
//   dotnet run --project stubs -- --urls "http://127.0.0.1:5080;https://127.0.0.1:5443"
// The 1C bases need the https address (sign-in by client certificate).
Umbar.Stubs.StubHost.Create(args).Run();
