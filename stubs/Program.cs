// Starts every stand-in of the outside servers in one process:
//   dotnet run --project stubs -- --urls "http://127.0.0.1:5080;https://127.0.0.1:5443"
// The 1C bases need the https address (sign-in by client certificate); the server certificate is
// written to umbar-stand-in.cer so that the client machine can trust it.
using System.Security.Cryptography.X509Certificates;

var app = Umbar.Stubs.StubHost.Create(args);
File.WriteAllBytes("umbar-stand-in.cer", app.Services.GetRequiredService<X509Certificate2>().Export(X509ContentType.Cert));
app.Run();
