/*
 * Tests the 1C side against the OneCServer stub: employee and organisation lists built from its
 * bases and saved to the settings folder, commands on one base after signing in, and each outcome
 * Auth can name. Every test starts from stubs.Reset, whose settings sign in by the test
 * certificate.
 */
using System.Collections.ObjectModel;
using Umbar.Stubs;
using Umbar_3.Classes;
using Xunit;
using static Umbar_3.Classes.OneC;

namespace Umbar_3.Tests;

[Collection("stubs")]
public class OneCTests(StubFixture stubs)
{
    [Fact]
    public async Task UpdateEmployees_fills_the_list_from_the_base_and_keeps_notes()
    {
        stubs.Reset();
        // Two seeded entries with notes: after the refresh Сидоров keeps his note, while Петрова,
        // seeded with Number 99999, comes back without one.
        Employees.EmployeesCollection = new()
        {
            new Employees.EmployeesClass { FIO = "Сидоров Олег Петрович", Number = "00002", INN = "770100000002", SNILS = "112-233-446 96", DateBirthDate = "02.07.1990", Comments = "звонить после 10" },
            new Employees.EmployeesClass { FIO = "Петрова Анна Сергеевна", Number = "99999", INN = "770100000001", SNILS = "112-233-445 95", DateBirthDate = "14.03.1985", Comments = "другой табельный" }
        };

        Assert.True(await Employees.UpdateEmployees());

        // The refreshed list adds Морозов, who was not seeded, at the end.
        Assert.Equal(new[] { "Петрова Анна Сергеевна", "Сидоров Олег Петрович", "Морозов Илья Андреевич" }, Employees.EmployeesCollection.Select(x => x.FIO));
        var sidorov = Employees.EmployeesCollection[1];
        Assert.Equal(("Бухгалтер", "Бухгалтерия", Employees.Sex.Муж, "звонить после 10"), (sidorov.Position, sidorov.Department, sidorov.Sex, sidorov.Comments));
        Assert.Null(Employees.EmployeesCollection[0].Comments);
        Assert.Contains("звонить после 10", File.ReadAllText(MySettings.RoamingFolder + "\\employees.json"));

        // A refresh that breaks on a short row keeps the list and the file as they were.
        var table = stubs.Server<OneCServer>().FindBase("/buh2012/zkgu/415");
        string saved = File.ReadAllText(MySettings.RoamingFolder + "\\employees.json"), broken = Path.GetTempFileName();
        // The replacement table keeps the first two lines of the usual one and appends a row with
        // only three tab-separated fields.
        File.WriteAllLines(broken, File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data", "employees.tsv")).Take(2).Append("Короткая Строка\t00009\tБухгалтер/Бухгалтерия"));
        table.Employees = broken;
        try { Assert.False(await Employees.UpdateEmployees()); }
        finally { table.Employees = "employees.tsv"; File.Delete(broken); }
        Assert.Equal(3, Employees.EmployeesCollection.Count);
        Assert.Equal("звонить после 10", Employees.EmployeesCollection[1].Comments);
        Assert.Equal(saved, File.ReadAllText(MySettings.RoamingFolder + "\\employees.json"));
    }

    [Fact]
    public async Task Bases_from_the_service_manager_make_one_organisation_per_name()
    {
        stubs.Reset();
        Organizations.OrganizationsCollection = new()
        {
            new Organizations.OrganizationClass { ShortName = "МКУ Центр бухгалтерского учета", IsFavorite = true },
            new Organizations.OrganizationClass { ShortName = "ГБУ Школа № 1", IsFavorite = false }
        };

        // The bases are grouped into one organisation per short name, so the school's BGU and ZKGU
        // bases land on one entry.
        Assert.True(await Organizations.GetAndWriteCollectionBasesOfOrganizationsFromCloud());

        Assert.Equal(2, Organizations.OrganizationsCollection.Count);
        var school = Organizations.OrganizationsCollection.Single(x => x.ShortName == "ГБУ Школа № 1");
        Assert.Equal((stubs.Https + "/buh2012/bgu/101", stubs.Https + "/buh2012/zkgu/101"), (school.LinkBGUBase, school.LinkZKGUBase));
        Assert.True(MySettings.Settings.IsHaveAccesToZKGUBases);

        Organizations.OrganizationsCollection = null;
        // Reading the collection back from disk shows the favourite flags set before the refresh
        // were kept and saved, and that МКУ has no ZKGU base link.
        Organizations.ReadCollection();
        var read = Organizations.OrganizationsCollection.Single(x => x.ShortName == "МКУ Центр бухгалтерского учета");
        Assert.True(read.IsFavorite);
        Assert.Null(read.LinkZKGUBase);
        Assert.False(Organizations.OrganizationsCollection.Single(x => x.ShortName == "ГБУ Школа № 1").IsFavorite);
    }

    [Fact]
    public async Task A_user_without_ZKGU_bases_has_no_ZKGU_access()
    {
        stubs.Reset();
        // Access is set beforehand so the test shows the refresh turning it off when the user
        // signed in with smirnova's credentials has no ZKGU base.
        MySettings.Settings.IsHaveAccesToZKGUBases = true;
        MySettings.Settings.WorkOn1CWithCredentials = true;
        MySettings.Settings.Credentials_1C_Collection = new() { new Credentials_1C_Class { IsActive = true, Login_1C = "smirnova", Password_1C = "Smirnova-2026" } };

        Assert.True(await Organizations.GetAndWriteCollectionBasesOfOrganizationsFromCloud());

        Assert.Equal(new[] { "ГБУ Школа № 1", "МКУ Центр бухгалтерского учета", "ГБДОУ Детский сад № 7" }, Organizations.OrganizationsCollection.Select(x => x.ShortName));
        Assert.False(MySettings.Settings.IsHaveAccesToZKGUBases);
    }

    [Fact]
    public async Task Commands_change_the_base_and_return_the_state_it_holds()
    {
        stubs.Reset();
        var server = stubs.Server<OneCServer>();
        var onec = new OneC();
        // Signing in to base 102 by the certificate comes first; every command below runs on that
        // session.
        Assert.Equal(AuthReturnCode.Success, await onec.Auth(stubs.Https + "/buh2012/bgu/102"));

        Assert.False(await onec.GetWriteModeStatus());
        Assert.True(await onec.SetStateWriteMode(true));
        Assert.True(server.FindBase("/buh2012/bgu/102").WriteMode);

        Assert.True(await onec.GetAccountingParameters(ParameterType.CentralizedPowers));
        // Set returns the value the base holds afterwards, not whether the call worked, so turning
        // CentralizedPowers off gives false, as the stub's base confirms.
        Assert.False(await onec.SetAccountingParameters(false, ParameterType.CentralizedPowers));
        Assert.False(server.FindBase("/buh2012/bgu/102").Accounting["CentralizedPowers"]);
        Assert.True(await onec.SetAccountingParameters(true, ParameterType.QuantitativeAccounting));
        Assert.True(await onec.GetAccountingParameters(ParameterType.GSMAccounting));

        int sessions = server.OpenSessions;
        // Logout ends one session on the server, and commands after it give null instead of a
        // state.
        await onec.Logout();
        Assert.Equal(sessions - 1, server.OpenSessions);
        Assert.Null(await onec.GetWriteModeStatus());
    }

    [Fact]
    public async Task Auth_signs_in_by_certificate_or_credentials_and_names_each_failure()
    {
        stubs.Reset();
        string bgu = stubs.Https + "/buh2012/bgu/101";
        var credentials = new Credentials_1C_Class { IsActive = true, Login_1C = "ivanov", Password_1C = "Pa$$w0rd-1c" };
        // The inactive entry with a wrong password comes first, so the later credential sign-ins
        // show that Auth picks the active entry.
        MySettings.Settings.Credentials_1C_Collection = new() { new Credentials_1C_Class { IsActive = false, Login_1C = "ivanov", Password_1C = "wrong" }, credentials };

        Assert.Equal(AuthReturnCode.Success, await new OneC().Auth(bgu));
        MySettings.Settings.WorkOn1CWithCredentials = true;
        MySettings.Settings.ActiveСertificateSN = null;
        Assert.Equal(AuthReturnCode.Success, await new OneC().Auth(bgu));
        // With no certificate chosen, credentials still sign in, but passing true demands the
        // certificate and gives NoCertificate.
        Assert.Equal(AuthReturnCode.NoCertificate, await new OneC().Auth(bgu, true));

        credentials.Password_1C = "wrong";
        Assert.Equal(AuthReturnCode.Refused, await new OneC().Auth(bgu));
        MySettings.Settings.ActiveСertificateSN = stubs.UserCertificate.SerialNumber;
        // With the certificate back, passing true signs in despite the wrong password.
        Assert.Equal(AuthReturnCode.Success, await new OneC().Auth(bgu, true));
        credentials.Password_1C = "";
        Assert.Equal(AuthReturnCode.NoCredentials, await new OneC().Auth(bgu));

        MySettings.Settings.WorkOn1CWithCredentials = false;
        // In certificate mode the stub's base 103 refuses, an unknown base number gives
        // ServerError and an unreachable host gives NoConnection.
        Assert.Equal(AuthReturnCode.Refused, await new OneC().Auth(stubs.Https + "/buh2012/bgu/103"));
        Assert.Equal(AuthReturnCode.ServerError, await new OneC().Auth(stubs.Https + "/buh2012/bgu/999"));
        Assert.Equal(AuthReturnCode.NoConnection, await new OneC().Auth(StubFixture.Dead + "/buh2012/bgu/101"));
    }
}
