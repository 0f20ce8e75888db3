// Stand-in host: builds one web application serving all stand-ins (1C bases and service
// manager, RUNBP, Naumen Service Desk, OpenWeatherMap, production calendar) from stubs/data.
// HTTPS uses a self-signed certificate for 127.0.0.1 made at start and asks for (does not
// require) a client certificate, which the 1C stand-in checks.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Https;

namespace Umbar.Stubs;

public static class StubHost
{
    public static WebApplication Create(string[] args, string dataFolder = null)
    {
        dataFolder ??= Path.Combine(AppContext.BaseDirectory, "data");
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        var serverCertificate = CreateServerCertificate();
        builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h =>
        {
            h.ServerCertificate = serverCertificate;
            h.ClientCertificateMode = ClientCertificateMode.AllowCertificate;
            h.AllowAnyClientCertificate();
        }));
        builder.Services.AddSingleton(serverCertificate);
        builder.Services.AddSingleton(new OneCServer(dataFolder));
        builder.Services.AddSingleton(new NsdServer(dataFolder));
        builder.Services.AddSingleton(new RunbpServer(dataFolder));
        builder.Services.AddSingleton(new WeatherServer(dataFolder));
        builder.Services.AddSingleton(new CalendarServer(dataFolder));

        var app = builder.Build();
        app.Services.GetRequiredService<OneCServer>().Map(app);
        app.Services.GetRequiredService<NsdServer>().Map(app);
        app.Services.GetRequiredService<RunbpServer>().Map(app);
        app.Services.GetRequiredService<WeatherServer>().Map(app);
        app.Services.GetRequiredService<CalendarServer>().Map(app);
        return app;
    }

    /// <summary>
    /// Self-signed server certificate for 127.0.0.1 and localhost; a client trusts it by adding it
    /// to its root store.
    /// </summary>
    static X509Certificate2 CreateServerCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Umbar stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    internal static T Load<T>(string dataFolder, string file) =>
        System.Text.Json.JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataFolder, file)),
            new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
}
