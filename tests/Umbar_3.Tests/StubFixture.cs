/*
 * Shared setup for every test class in the stubs collection: one fixture starts the stub host on
 * free local ports, trusts its HTTPS certificate, adds a user certificate and hands out server
 * objects and fresh settings. Tests run one at a time, since they all change the static MySettings
 * and the stub servers' state; Dispose removes both certificates, stops the host and deletes the
 * temporary folder.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Umbar.Stubs;
using Umbar_3;
using Umbar_3.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Umbar_3.Tests;

[CollectionDefinition("stubs")]
public class StubsCollection : ICollectionFixture<StubFixture> { }

/// <summary>
/// Starts all stand-ins on 127.0.0.1 (HTTP and HTTPS), trusts the stand-in's server certificate
/// and puts a user certificate for "Иванов Иван Иванович" into the personal store. The settings
/// folder is a temporary one.
/// </summary>
public sealed class StubFixture : IDisposable
{
    public readonly WebApplication App;
    public readonly string Http, Https;
    public readonly X509Certificate2 UserCertificate;
    readonly X509Certificate2 serverCertificate;
    readonly string home = Directory.CreateTempSubdirectory("umbar-tests").FullName;

    public StubFixture()
    {
        // Set before anything else, so the settings folder is made inside the temporary one.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        // Port 0 lets the system choose free ports; the real addresses are read from App.Urls once
        // the host has started.
        App = StubHost.Create(new[] { "--urls", "http://127.0.0.1:0;https://127.0.0.1:0" });
        App.StartAsync().GetAwaiter().GetResult();
        Http = App.Urls.First(u => u.StartsWith("http:"));
        Https = App.Urls.First(u => u.StartsWith("https:"));
        // Only the certificate's raw data is copied, so the Root store gets the public certificate
        // without the server's key.
        serverCertificate = X509CertificateLoader.LoadCertificate(App.Services.GetRequiredService<X509Certificate2>().RawData);
        Store(StoreName.Root, s => s.Add(serverCertificate));

        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Иванов Иван Иванович", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
        // Reloaded from a PFX export with its private key as exportable, giving a copy that
        // outlives the disposed one.
        UserCertificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
        Store(StoreName.My, s => s.Add(UserCertificate));
    }

    /// <summary>
    /// Returns the stub server object registered in the host's services, so tests can read or
    /// change its state.
    /// </summary>
    public T Server<T>() => App.Services.GetRequiredService<T>();

    /// <summary>
    /// Fresh settings pointing at the stand-ins, signed in to 1C by the test certificate and to
    /// the service desk as ivanov; the lists the classes keep are emptied.
    /// </summary>
    public void Reset()
    {
        MySettings.Settings = new MySettingsClass
        {
            LinkNSDOpenedCircle = Http + "/",
            LinkNSDClosedCircle = Http + "/",
            LinkServiceManager = Https + "/buh2012/sm",
            LinkEmployeesBase = Https + "/buh2012/zkgu/415",
            LinkRUNBP = Http + "/epbs/registry/ubpandnubp",
            LinkWeather = Http + "/data/2.5/weather",
            LinkCalendar = Http + "/api/getdata",
            ActiveСertificateSN = UserCertificate.SerialNumber,
            Login_NSD = "ivanov",
            Password_NSD = "Nsd-Secret-7"
        };
        MySettings.Save().Wait();
        // The lists are nulled so no test sees organisations or employees left by another.
        Organizations.OrganizationsCollection = null;
        Employees.EmployeesCollection = null;
    }

    public static string Dead => "http://127.0.0.1:9";

    static void Store(StoreName name, Action<X509Store> action)
    {
        using var store = new X509Store(name, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        action(store);
    }

    public void Dispose()
    {
        Store(StoreName.My, s => s.Remove(UserCertificate));
        Store(StoreName.Root, s => s.Remove(serverCertificate));
        App.StopAsync().GetAwaiter().GetResult();
        Directory.Delete(home, true);
    }
}
