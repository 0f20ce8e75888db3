/*
 * Exercises the service-desk client NSD against the NsdServer stub: signing in, walking the
 * catalogue, creating requests, then commenting on, closing and reopening them. Each test starts
 * from stubs.Reset, and the tests that check what arrived read the server's Requests list, whose
 * last entry is the request just posted.
 */
using Umbar.Stubs;
using Umbar_3.Classes;
using Umbar_3.Pages;
using Xunit;

namespace Umbar_3.Tests;

[Collection("stubs")]
public class NsdTests(StubFixture stubs)
{
    /// <summary>
    /// Writes the bytes into a new temporary folder under the given name and describes the file as
    /// an attachment whose size is in thousands of bytes, so the four bytes used below give 0.004.
    /// </summary>
    static AttachmentsClass Attachment(string name, byte[] bytes)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllBytes(path, bytes);
        return new AttachmentsClass { name = name, path = path, size = bytes.Length / 1000.0 };
    }

    [Fact]
    public async Task Checking_the_sign_in_gives_true_false_or_null_and_names_the_user()
    {
        stubs.Reset();
        var nsd = new NSD();
        Assert.True(await nsd.Authorization(true));
        // A forced sign-in leaves an access token in the shared settings.
        Assert.NotNull(MySettings.Settings.AccessToken_NSD);
        Assert.Contains("Иванов Иван Иванович", await nsd.GetInfoAboutUser());

        MySettings.Settings.Password_NSD = "wrong";
        // With the wrong password the plain call still returns true while the token from the
        // sign-in above is held, and only the forced one is refused with false.
        Assert.True(await new NSD().Authorization());
        Assert.False(await new NSD().Authorization(true));

        MySettings.Settings.CircleType = CircleType.Closed;
        MySettings.Settings.LinkNSDClosedCircle = StubFixture.Dead + "/";
        var closed = new NSD();
        // Switching the circle to Closed makes a new client build its host from
        // LinkNSDClosedCircle; an unreachable host yields null, kept apart from a refusal's false.
        Assert.Equal(StubFixture.Dead + "/", closed.host_headers);
        Assert.Null(await closed.Authorization(true));
    }

    [Fact]
    public async Task The_catalogue_chain_follows_the_keys_chosen_before()
    {
        stubs.Reset();
        var nsd = new NSD();
        Assert.True(await nsd.Authorization());

        // Each level is asked with the keys chosen at the levels above it: Route with the service,
        // Catalog with service and route, Component with all three.
        Assert.Equal("Сетевая инфраструктура", (await nsd.GetCatalogsComponent("Service"))["service$300000001"]);
        Assert.Equal(new[] { "service$300000010" }, (await nsd.GetCatalogsComponent("Route", "service$300000001")).Keys);
        Assert.Equal(new[] { "catalogs$300000100" }, (await nsd.GetCatalogsComponent("Catalog", "service$300000001", "service$300000010")).Keys);
        var components = await nsd.GetCatalogsComponent("Component", "service$300000001", "service$300000010", "catalogs$300000100");
        Assert.Equal(new[] { "VPN", "Рабочее место" }, components.Values);
        Assert.Null(await nsd.GetCatalogsComponent("Route", "service$404"));
    }

    [Fact]
    public async Task A_request_goes_where_its_area_sends_it_with_description_and_files()
    {
        stubs.Reset();
        var server = stubs.Server<NsdServer>();
        // Each area maps to a fixed service, route and catalogue; the MRF28 areas for PPO and
        // Other share one triple, while IS and TSU differ only in the route.
        var expected = new Dictionary<AreaTypeRequest, string>
        {
            [AreaTypeRequest.OneC_BGU] = "service$121300441 service$121387541 catalogs$121388842",
            [AreaTypeRequest.OneC_ZKGU] = "service$121300441 service$121387549 catalogs$121388898",
            [AreaTypeRequest.MRF28_PPO_BGU] = "service$219073901 service$219073922 catalogs$219083150",
            [AreaTypeRequest.MRF28_PPO_ZKGU] = "service$219073901 service$219073922 catalogs$219083150",
            [AreaTypeRequest.MRF28_Other] = "service$219073901 service$219073922 catalogs$219083150",
            [AreaTypeRequest.MRF28_IS] = "service$219073901 service$219073923 catalogs$219083150",
            [AreaTypeRequest.MRF28_TSU] = "service$219073901 service$219073924 catalogs$219083150",
        };
        var nsd = new NSD();
        Assert.True(await nsd.Authorization(true));
        byte[] bytes = { 1, 2, 3, 250 };
        foreach (var (area, route) in expected)
        {
            var content = new CreateRequestClass { area = area, Description = "Не открывается отчет " + area, Attachments = new() { Attachment("screen.png", bytes) } };
            var result = await nsd.CreateRequest(content);

            var stored = server.Requests.Last();
            // CreateRequest returns the request number as the key and the very content object
            // passed in as the value.
            Assert.Equal(stored.Number.ToString(), result.Value.Key);
            Assert.Same(content, result.Value.Value);
            Assert.Equal(route, $"{stored.Service.Uuid} {stored.Route.Uuid} {stored.Catalog.Uuid}");
            Assert.Equal("Не открывается отчет " + area, stored.Description);
            Assert.Equal(bytes, Assert.Single(stored.Files).Bytes);
        }
    }

    [Fact]
    public async Task A_request_is_refused_without_a_valid_access_key_or_description()
    {
        stubs.Reset();
        MySettings.Settings.AccessToken_NSD = "not a key";
        // An access token the server does not know makes CreateRequest return null, and after a
        // valid sign-in a description of only whitespace is refused with null too.
        Assert.Null(await new NSD().CreateRequest(new CreateRequestClass { area = AreaTypeRequest.MRF28_IS, Description = "текст" }));
        Assert.True(await new NSD().Authorization(true));
        Assert.Null(await new NSD().CreateRequest(new CreateRequestClass { area = AreaTypeRequest.MRF28_IS, Description = " " }));
    }

    [Fact]
    public async Task Working_on_a_request_comments_files_close_and_reopen()
    {
        stubs.Reset();
        var server = stubs.Server<NsdServer>();
        var nsd = new NSD();
        Assert.True(await nsd.Authorization(true));
        var created = await nsd.CreateRequest(new CreateRequestClass { area = AreaTypeRequest.MRF28_PPO_BGU, Description = "Ошибка проведения" });
        var request = server.Requests.Single(r => r.Number.ToString() == created.Value.Key);

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes("журнал ошибок");
        // A comment with text and a file is accepted; one with no files and empty text returns
        // false.
        Assert.True(await nsd.OperationsWithRequest(request.Uuid, NSD.TypeOperationsWithRequest.addcomments, new() { Attachment("log.txt", bytes) }, "Прикладываю журнал"));
        Assert.False(await nsd.OperationsWithRequest(request.Uuid, NSD.TypeOperationsWithRequest.addcomments, null, ""));

        var mine = (await nsd.ReadMyRequests((done, total) => { })).Single(r => r.uuid == request.Uuid);
        var comment = Assert.Single(mine.CustomComments);
        Assert.Equal("Прикладываю журнал", comment.text);
        // The downloaded file keeps the attachment's title as its name and the uploaded bytes as
        // its content.
        string path = await nsd.DownloadFile(comment.files[0].uuid, comment.files[0].title);
        Assert.Equal(bytes, File.ReadAllBytes(path));
        Assert.Equal("log.txt", Path.GetFileName(path));

        Assert.True(await nsd.OperationsWithRequest(request.Uuid, NSD.TypeOperationsWithRequest.close));
        Assert.Equal("closed", request.State);
        // Closing an already closed request returns false, and reopening needs a text: null is
        // refused, a reason is accepted and leaves the request resumed and closable again.
        Assert.False(await nsd.OperationsWithRequest(request.Uuid, NSD.TypeOperationsWithRequest.close));
        Assert.False(await nsd.OperationsWithRequest(request.Uuid, NSD.TypeOperationsWithRequest.reopen, null, null));
        Assert.True(await nsd.OperationsWithRequest(request.Uuid, NSD.TypeOperationsWithRequest.reopen, null, "Ошибка повторилась"));
        Assert.Equal("resumed", request.State);
        Assert.True((await nsd.ReadMyRequests((done, total) => { })).Single(r => r.uuid == request.Uuid).canClose);
    }
}
