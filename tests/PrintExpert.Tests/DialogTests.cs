/*
 * Drives the settings, duplex, version, licence and trial dialogs through FormDriver.ShowDialog.
 * That method takes a factory and then one step per window, in the order the windows appear,
 * including nested dialogs and message boxes, and returns the top form's result. The constructor
 * saves default user settings and clears PrevID, so each test starts with defaults and a fresh
 * 15-day trial. SystemSettings records the arguments of each SaveSettings call so that tests can
 * check what would be saved, or that nothing was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Intercom.SuperPrint;
using ValriLio;
using Xunit;

/// <summary>The WinForms dialogs, opened and driven under Xvfb.</summary>
public class DialogTests
{
    public DialogTests()
    {
        TestEnv.Installed();
        PrSettingsParser.Save(new PrUserSettings());
        Settings.PerMachine.PrevID = "";
    }

    static PrSystemSettingForm SystemSettings(List<object[]> saved)
    {
        var form = new PrSystemSettingForm(new PrSettingsParserEx(null));
        form.SaveSettings += (folder, resolution, mono, reflect, ability, autoChange) => saved.Add(new object[] { folder, resolution, mono, reflect, ability, autoChange });
        return form;
    }

    [Fact]
    public void SystemSettingsSavesPresetAndFolder()
    {
        var saved = new List<object[]>();
        string folder = TestEnv.NewFolder("emf");
        int shownIndex = -1;
        DialogResult r = FormDriver.ShowDialog(() => SystemSettings(saved),
            f => shownIndex = f.Find<ComboBox>("cmbSettingType").SelectedIndex,
            f => { f.Find<ComboBox>("cmbSettingType").SelectedIndex = 1; f.Find<TextBox>("txtEmfFolderPath").Text = folder; },
            f => f.Press("btnRegist"));

        // With default settings the settings-type combo opens at index 3; choosing index 1 then
        // saves the speed values, 0.5 and four false flags.
        Assert.Equal(3, shownIndex);
        Assert.Equal(DialogResult.OK, r);
        // The chosen folder is saved with a backslash appended.
        Assert.Equal(new object[] { folder + "\\", 0.5f, false, false, false, false }, saved[0]);
    }

    [Fact]
    public void SystemSettingsDetailsRoundTrip()
    {
        var saved = new List<object[]>();
        // The details dialog's choices (4.0 and three flags on) move the combo to index 2, the
        // quality preset. Turning auto-change on as well matches no preset, and the combo moves to
        // index 3.
        DialogResult r = FormDriver.ShowDialog(() => SystemSettings(saved),
            f => f.Press("btnEditDetails"),
            d =>
            {
                d.Find<ComboBox>("cmbPreviewResolution").SelectedIndex = 2;
                d.Find<CheckBox>("chkMonochromePreview").Checked = true;
                d.Find<CheckBox>("chkReflectSavingRate").Checked = true;
                d.Find<CheckBox>("chkPrinterAbility").Checked = true;
                d.Press("btnOK");
            },
            f => { Assert.Equal(2, f.Find<ComboBox>("cmbSettingType").SelectedIndex); f.Press("btnEditDetails"); },
            d => { Assert.Equal(2, d.Find<ComboBox>("cmbPreviewResolution").SelectedIndex); d.Find<CheckBox>("chkAutoChangeDisablePrintedPage").Checked = true; d.Press("btnOK"); },
            f => { Assert.Equal(3, f.Find<ComboBox>("cmbSettingType").SelectedIndex); f.Press("btnRegist"); });

        Assert.Equal(DialogResult.OK, r);
        // Skip(1) leaves out the folder, so only the five detail values are compared.
        Assert.Equal(new object[] { 4f, true, true, true, true }, saved[0].Skip(1));
    }

    [Fact]
    public void SystemSettingsRefusesEmptyFolder()
    {
        var saved = new List<object[]>();
        string shown = null;
        // An empty folder brings up a message box and keeps the dialog open, so the test has to
        // cancel it, and no save is recorded.
        DialogResult r = FormDriver.ShowDialog(() => SystemSettings(saved),
            f => { f.Find<TextBox>("txtEmfFolderPath").Text = ""; f.Press("btnRegist"); },
            box => { shown = FormDriver.MessageText(box); box.Close(); },
            f => f.Press("btnCancel"));

        Assert.Contains("出力フォルダーが指定されていません", shown);
        Assert.Equal(DialogResult.Cancel, r);
        Assert.Empty(saved);
    }

    [Fact]
    public void DuplexSettingsSaveReverseModes()
    {
        // Saving settings under Office_Laser first gives the printer combo that item to select and
        // gives the test a file to reload.
        PrSettingsParser.Save(new PrPrinterSettings(), "Office_Laser");
        DialogResult r = FormDriver.ShowDialog(() => new PrDuplexPrintSettingForm(new PrSettingsParserEx(null)),
            f => f.Find<ComboBox>("cmbPrinter").SelectedItem = "Office_Laser",
            f =>
            {
                f.Find<ComboBox>("cmbPortraitLong").SelectedIndex = 2;
                f.Find<ComboBox>("cmbLandscapeShort").SelectedIndex = 1;
                f.Press("btnOK");
            });

        Assert.Equal(DialogResult.OK, r);
        var saved = (PrPrinterSettings)PrSettingsParser.Load(typeof(PrPrinterSettings), "Office_Laser");
        // Index 2 for portrait long side gives reverse and index 1 for landscape short side gives
        // normal, while the untouched portrait short side stays disable.
        Assert.Equal(PrPrinterSettings.DuplexMode.reverse, saved.PortraitLongSideReverseMode);
        Assert.Equal(PrPrinterSettings.DuplexMode.disable, saved.PortraitShortSideReverseMode);
        Assert.Equal(PrPrinterSettings.DuplexMode.normal, saved.LandscapeShortSideReverseMode);
    }

    [Fact]
    public void VersionShowsProductVersionAndTrialDays()
    {
        string product = null, version = null, serial = null;
        FormDriver.ShowDialog(() => new PrVersionForm(),
            f => { product = f.Find<Label>("label1").Text; version = f.Find<Label>("labelVersion").Text; serial = f.Find<Label>("lblSerial").Text; f.Close(); });

        Assert.Equal("Print Expert", product);
        Assert.Equal("Version 1.0.2.0", version);
        // PrevID was cleared in the constructor, so the version dialog shows a full trial.
        Assert.Contains("残り15日", serial);
    }

    /// <summary>
    /// A key that is too short, and a full-length key that can't be verified, each show a message,
    /// leave RegistrationNo empty and keep trial mode.
    /// </summary>
    [Theory]
    [InlineData("PETW100", "短い製品シリアル番号")]
    [InlineData("ABCD12345678ZZ", "確認ができませんでした")]
    public void LicenceRefusesBadKeys(string key, string message)
    {
        string shown = null;
        DialogResult r = FormDriver.ShowDialog(() => new frmLicense(),
            f => { f.Find<MaskedTextBox>("textLicenseKey").Text = key; f.Press("btnOK"); },
            box => { shown = FormDriver.MessageText(box); box.Close(); },
            f => f.Press("btnCancel"));

        Assert.Contains(message, shown);
        Assert.NotEqual(DialogResult.OK, r);
        Assert.Equal("", Settings.PerMachine.RegistrationNo);
        Assert.True(Common.IsTrialMode());
    }

    [Fact]
    public void ExpiredTrialNeedsLicence()
    {
        // A start 20 days back is past the 15-day trial, so the label shows the expired message.
        Settings.PerMachine.PrevID = DateTime.Now.AddDays(-20).ToFileTimeUtc().ToString();
        try
        {
            string text = null;
            // The licence dialog is cancelled, so pressing btnOK, relabelled 終了 with a Cancel
            // result, closes the form without OK.
            DialogResult r = FormDriver.ShowDialog(() => new frmExpired(),
                f => { text = f.Find<Label>("lblMessage").Text; f.Press("btnLicense"); },
                licence => licence.Press("btnCancel"),
                f => f.Press("btnOK"));

            Assert.Contains("終了しました", text);
            Assert.NotEqual(DialogResult.OK, r);
        }
        finally
        {
            Settings.PerMachine.PrevID = "";
        }
    }

    [Fact]
    public void TrialGoesOn()
    {
        string text = null;
        // SetRemainString runs before ShowDialog so that the Load handler can put the remaining
        // days into the label.
        DialogResult r = FormDriver.ShowDialog(() => { var dlg = new frmExpired(); dlg.SetRemainString(Common.GetRemainDayStr()); return dlg; }, f => { text = f.Find<Label>("lblMessage").Text; f.Press("btnOK"); });

        Assert.Contains("体験版の有効期間はあと15日です", text);
        // In a running trial the Load handler gives btnOK the OK result.
        Assert.Equal(DialogResult.OK, r);
    }
}
