/*
 * Checks how agent and force settings are read from ini text written to a fresh folder, and how
 * the settings parser saves, reloads and deletes per-printer and per-user files. It also checks
 * that string encryption round-trips and that the trial counts down from the first-use time in
 * Settings.PerMachine.PrevID. The constructor prepares the installed environment and a new folder
 * for every test, and WriteIni puts each test's ini text in that folder. The trial test resets
 * PrevID in finally so that later tests start a fresh trial.
 */
using System;
using System.IO;
using Intercom.SuperPrint;
using Xunit;

/// <summary>The settings, encryption and trial rules the core library's jobs rest on.</summary>
public class CoreRulesTests
{
    readonly string dir;

    public CoreRulesTests()
    {
        TestEnv.Installed();
        dir = TestEnv.NewFolder("core");
    }

    string WriteIni(string name, string text)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void AgentSettingsLoadAndSave()
    {
        // DebugTraceFlag=1 reads as true but MonochromePreviewFlag=2 reads as false, and the
        // absent SendCommandLineTimeout falls back to 10000.
        string path = WriteIni("a.ini", "[SystemSetting]\nInstalledFolder=C:\\PE\nVersion=1.0.2.0000\nEmfFolder=/tmp/emf\nDebugTraceFlag=1\nMonochromePreviewFlag=2\nEnablePrinterAbility=1\n");
        var s = new PrAgentSettings(path);
        Assert.Equal(@"C:\PE", s.InstalledFolder);
        Assert.Equal("/tmp/emf", s.EmfFolder);
        Assert.True(s.DebugTraceFlag);
        Assert.False(s.MonochromePreviewFlag);
        Assert.Equal(10000, s.SendCommandLineTimeout);
        Assert.True(s.EnablePrinterAbility);

        s.MonochromePreviewFlag = true;
        s.EnablePrinterAbility = false;
        // Saving to a second file and reloading it shows that the changed flags and Version carry
        // over, while DebugTraceFlag comes back false.
        s.Save(Path.Combine(dir, "b.ini"));
        var b = new PrAgentSettings(Path.Combine(dir, "b.ini"));
        Assert.True(b.MonochromePreviewFlag);
        Assert.False(b.EnablePrinterAbility);
        Assert.Equal("1.0.2.0000", b.Version);
        Assert.False(b.DebugTraceFlag);

        // A path in a folder that doesn't exist makes Save throw a plain Exception whose message
        // contains 保存に失敗 (save failed).
        Exception e = Assert.Throws<Exception>(() => s.Save(Path.Combine(dir, "nofolder", "c.ini")));
        Assert.Contains("保存に失敗", e.Message);
    }

    [Fact]
    public void AgentSettingsLoadErrors()
    {
        // Each missing piece has its own message: no file, then no InstalledFolder, then no
        // Version when an InstalledFolder is present.
        Assert.Contains("ファイルが見つかりません", Assert.Throws<Exception>(() => new PrAgentSettings(Path.Combine(dir, "none.ini"))).Message);
        string noFolder = WriteIni("n.ini", "[SystemSetting]\nVersion=1\n");
        Assert.Contains("インストールフォルダー", Assert.Throws<Exception>(() => new PrAgentSettings(noFolder)).Message);
        string noVersion = WriteIni("v.ini", "[SystemSetting]\nInstalledFolder=x\n");
        Assert.Contains("モジュールバージョン", Assert.Throws<Exception>(() => new PrAgentSettings(noVersion)).Message);

        // Without EmfFolder, the folder falls back to the common application data folder, and
        // TestEnv.Ini is expected to give that same value for the file.
        string noEmf = WriteIni("e.ini", "[SystemSetting]\nInstalledFolder=x\nVersion=1\n");
        string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        Assert.Equal(common, new PrAgentSettings(noEmf).EmfFolder);
        Assert.Equal(common, TestEnv.Ini("EmfFolder", noEmf));
    }

    [Fact]
    public void SettingsParserRoundTrips()
    {
        var ps = new PrPrinterSettings { PortraitLongSideReverseMode = PrPrinterSettings.DuplexMode.reverse, EconomizeRate = 50 };
        // The ':' and '/' in the printer name each become '_' in the file name, and the enum is
        // written by its name, as the >reverse< check shows.
        PrSettingsParser.Save(ps, "Printer:A/B");
        Assert.True(File.Exists(Path.Combine(PrPath.BaseFolder, "Printer_A_B.settings")));
        Assert.Contains(">reverse<", File.ReadAllText(Path.Combine(PrPath.BaseFolder, "Printer_A_B.settings")));
        var back = (PrPrinterSettings)PrSettingsParser.Load(typeof(PrPrinterSettings), "Printer:A/B");
        Assert.Equal(PrPrinterSettings.DuplexMode.reverse, back.PortraitLongSideReverseMode);
        // The test expects an EconomizeRate saved as 50 to load back as 25.
        Assert.Equal(25, back.EconomizeRate);

        var us = new PrUserSettings { LayoutCount = 4, PrinterName = "プリンター" };
        PrSettingsParser.Save(us);
        var usBack = (PrUserSettings)PrSettingsParser.Load(typeof(PrUserSettings));
        Assert.Equal(4, usBack.LayoutCount);
        // Copy is expected to keep a Collate of false rather than reset it.
        Assert.False(new PrUserSettings { Collate = false }.Copy().Collate);
        Assert.Equal("プリンター", usBack.PrinterName);
        Assert.True(File.Exists(Path.Combine(PrPath.UserFolder, "UserSetting.settings")));

        var ex = new PrSettingsParserEx(null);
        var ups = new PrUserPrinterSettings { DuplexFlag = true, IsBindLongSide = false, ColorFlag = false };
        ex.Save(ups, "P1");
        var upsBack = (PrUserPrinterSettings)ex.Load(typeof(PrUserPrinterSettings), "P1");
        Assert.True(upsBack.DuplexFlag);
        Assert.False(upsBack.IsBindLongSide);
        // A ColorFlag saved as false is expected to load back as true, while DuplexFlag and
        // IsBindLongSide keep their saved values.
        Assert.True(upsBack.ColorFlag);

        // Delete returns true when it removes the file, and false on the second call because
        // nothing is left to remove.
        Assert.True(PrSettingsParser.Delete(typeof(PrUserPrinterSettings), "P1", PrPath.UserAccountNameForPath));
        Assert.False(PrSettingsParser.Delete(typeof(PrUserPrinterSettings), "P1", PrPath.UserAccountNameForPath));
    }

    [Fact]
    public void SettingsParserErrors()
    {
        // A missing file surfaces as FileNotFoundException from both parsers. A missing name, a
        // settings type the parser refuses to save (規定外) and unreadable XML each throw a plain
        // Exception with its own message.
        Assert.Throws<FileNotFoundException>(() => PrSettingsParser.Load(typeof(PrPrinterSettings), "no such printer"));
        Assert.Throws<FileNotFoundException>(() => new PrSettingsParserEx(null).Load(typeof(PrPrinterSettings), "no such printer"));
        Assert.Contains("名前の設定が必要", Assert.Throws<Exception>(() => PrSettingsParser.Load(typeof(PrPrinterSettings))).Message);
        Assert.Contains("名前の設定が必要", Assert.Throws<Exception>(() => new PrSettingsParserEx(null).Save(new PrPrinterSettings())).Message);
        Assert.Contains("規定外", Assert.Throws<Exception>(() => PrSettingsParser.Save(new PrForceSettings(), "x")).Message);
        File.WriteAllText(Path.Combine(PrPath.BaseFolder, "broken.settings"), "<not xml");
        Assert.Contains("読み込めません", Assert.Throws<Exception>(() => PrSettingsParser.Load(typeof(PrPrinterSettings), "broken")).Message);
    }

    [Fact]
    public void ForceSettingsKeepRangeAndFixedValues()
    {
        // Out-of-range ini values are expected to map as follows: MonochromeMode -2 to
        // MONOCHROME_FIX, DuplexMode 3 to NONE and LayoutMode 5 to BOOKLET.
        string path = WriteIni("f.ini", "[ForceSetting]\nMonochromeMode=-2\nDuplexMode=3\nLayoutMode=5\n");
        var f = new PrForceSettings(path);
        Assert.Equal(PrDefine.FORCE_MONOCHROMEMODE_MONOCHROME_FIX, f.ForceMonochromeMode);
        Assert.Equal(PrDefine.FORCE_DUPLEXMODE_NONE, f.ForceDuplexMode);
        Assert.Equal(PrDefine.FORCE_LAYOUTMODE_BOOKLET, f.ForceLayoutMode);

        // LayoutMode -6 gives 0, and a missing file gives 0 rather than throwing.
        f = new PrForceSettings(WriteIni("g.ini", "[ForceSetting]\nLayoutMode=-6\n"));
        Assert.Equal(0, f.ForceLayoutMode);
        Assert.Equal(0, new PrForceSettings(Path.Combine(dir, "none.ini")).ForceMonochromeMode);
    }

    [Fact]
    public void EncryptRoundTripAndTamper()
    {
        string enc = PrEncrypt.StringEncrypt("用紙削減 Print Expert");
        // The fixed ending pins the encrypted form of this input, so any change to the encryption
        // fails here.
        Assert.EndsWith("Edvh4rO3", enc);
        Assert.DoesNotContain("Print", enc);
        Assert.Equal("用紙削減 Print Expert", PrEncrypt.StringDecrypt(enc));
        // Four extra characters in front of the encrypted text make decryption throw.
        Assert.ThrowsAny<Exception>(() => PrEncrypt.StringDecrypt("AAAA" + enc));
    }

    [Fact]
    public void TrialDaysCountDownFromFirstUse()
    {
        Assert.True(Common.IsTrialMode());
        Assert.Equal("体験版", Common.GetRegistrationDesc());
        try
        {
            // An empty PrevID counts as first use: the full 15 days show, and one of these calls
            // stores a start time in PrevID.
            Settings.PerMachine.PrevID = "";
            Assert.Equal("残り15日", Common.GetExpiryCountOrRegKey());
            Assert.False(Common.IsExpired());
            Assert.NotEqual("", Settings.PerMachine.PrevID);

            // A start 10.5 days ago leaves 4.5 of the 15 days, which is shown as 5.
            Settings.PerMachine.PrevID = DateTime.Now.AddDays(-10.5).ToFileTimeUtc().ToString();
            Assert.Equal("体験版の有効期間はあと5日です", Common.GetRemainDayStr());

            // A start 15.5 days ago counts as expired, and so does a PrevID that isn't a number.
            Settings.PerMachine.PrevID = DateTime.Now.AddDays(-15.5).ToFileTimeUtc().ToString();
            Assert.Equal("期限切れ", Common.GetExpiryCountOrRegKey());
            Assert.True(Common.IsExpired());

            Settings.PerMachine.PrevID = "garbage";
            Assert.True(Common.IsExpired());

            // A start time 3 days in the future still shows the full 15 days.
            Settings.PerMachine.PrevID = DateTime.Now.AddDays(3).ToFileTimeUtc().ToString();
            Assert.Equal("残り15日", Common.GetExpiryCountOrRegKey());
        }
        finally
        {
            Settings.PerMachine.PrevID = "";
        }
    }
}
