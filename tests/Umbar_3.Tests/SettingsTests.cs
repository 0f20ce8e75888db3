/*
 * Tests settings storage and the cipher under it: Save encrypts the JSON with Access_Hash and
 * skips writing without one, Load takes plain JSON too, and StringCipher.Decrypt answers null for
 * anything that is not a cipher of the phrase.
 */
using Umbar_3.Classes;
using Umbar_3.Classes.Cipher;
using Xunit;

namespace Umbar_3.Tests;

[Collection("stubs")]
public class SettingsTests(StubFixture stubs)
{
    static string SettingsFile => MySettings.RoamingFolder + "\\Settings.json";

    [Fact]
    public async Task Save_writes_the_settings_encrypted_with_the_access_hash()
    {
        stubs.Reset();
        // stubs.Reset does not set Access_Hash, so the test sets a phrase before saving.
        MySettings.Settings.Access_Hash = "phrase of this machine";
        await MySettings.Save();

        string file = File.ReadAllText(SettingsFile);
        Assert.DoesNotContain("ivanov", file);
        Assert.Contains("\"Login_NSD\":\"ivanov\"", StringCipher.Decrypt(file, "phrase of this machine"));
        Assert.Null(StringCipher.Decrypt(file, "another phrase"));
    }

    [Fact]
    public async Task Save_without_an_access_hash_writes_nothing()
    {
        stubs.Reset();
        // The file is deleted first, so its absence afterwards can only come from this Save.
        File.Delete(SettingsFile);
        MySettings.Settings.Login_NSD = "someone";
        await MySettings.Save();
        Assert.False(File.Exists(SettingsFile));
    }

    [Fact]
    public void Load_reads_a_plain_json_file_and_drops_the_access_token()
    {
        stubs.Reset();
        // CircleType is given as the number 1 and reads back as Closed; the stored access token is
        // not kept.
        File.WriteAllText(SettingsFile, "{\"Login_NSD\":\"plain\",\"AccessToken_NSD\":\"old-key\",\"CircleType\":1,\"LinkWeather\":\"http://127.0.0.1:1/w\"}");
        MySettings.Load();
        Assert.Equal("plain", MySettings.Settings.Login_NSD);
        Assert.Equal(CircleType.Closed, MySettings.Settings.CircleType);
        Assert.Equal("http://127.0.0.1:1/w", MySettings.Settings.LinkWeather);
        Assert.Null(MySettings.Settings.AccessToken_NSD);
    }

    [Fact]
    public void Turning_on_work_with_credentials_notifies_under_the_propertys_name()
    {
        stubs.Reset();
        var names = new List<string>();
        MySettings.Settings.PropertyChanged += (s, e) => names.Add(e.PropertyName);
        MySettings.Settings.WorkOn1CWithCredentials = true;
        // Exactly one notification is expected, under the property's own name.
        Assert.Equal(new[] { nameof(MySettingsClass.WorkOn1CWithCredentials) }, names);
    }

    [Fact]
    public void Cipher_gives_null_for_what_is_no_cipher_of_the_phrase()
    {
        string cipher = StringCipher.Encrypt("{\"a\":1}", "phrase");
        Assert.Equal("{\"a\":1}", StringCipher.Decrypt(cipher, "phrase"));
        Assert.Null(StringCipher.Decrypt("{\"a\":1}", "phrase"));
        char[] tampered = cipher.ToCharArray();
        // Flipping between A and B always changes the character at index 30, whatever it was.
        tampered[30] = tampered[30] == 'A' ? 'B' : 'A';
        Assert.Null(StringCipher.Decrypt(new string(tampered), "phrase"));
        Assert.Null(StringCipher.Encrypt("{\"a\":1}", null));
    }

    [Fact]
    public void VerifyLocal_refuses_a_machine_the_installer_has_not_bound()
    {
        stubs.Reset();
        Assert.False(Security.VerifyLocal());
        MySettings.Settings.Access_Hash = "hash of some other machine";
        Assert.False(Security.VerifyLocal());
        // The foreign hash is not this machine's GetHash, so the second refusal is not a match by
        // chance.
        Assert.NotEqual(Security.GetHash(), MySettings.Settings.Access_Hash);
    }

    [Fact]
    public async Task Certificate_list_holds_the_users_certificate_with_its_serial_number()
    {
        var list = await Certificates.GetListOfCertificates();
        var mine = Assert.Single(list, x => x.SN == stubs.UserCertificate.SerialNumber);
        // The list names the certificate by its subject, here the CN set in StubFixture.
        Assert.StartsWith("Иванов Иван Иванович", mine.Name);
    }
}
