/*
 * Builds print jobs of blank EMF pages on the Office_Laser queue and checks what
 * PrPrintControl.Print writes back. That covers the duplex reverse modes in the printer's
 * .settings file and the ink-saver values in the SDK ini that ISDK_SETTINGS points at. Other tests
 * query PrIS3Library for printers and per-printer settings, and drive PrPrintDataProc's cells,
 * booklet order and borders on A4 in hundredths of an inch. The constructor deletes the SDK ini,
 * so each test starts with no SDK settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intercom.SuperPrint;
using Xunit;

/// <summary>
/// The print job up to the drawing of its pages, and the rules it rests on: the duplex reverse
/// modes, the ink-saver settings through the SDK, and the sheet layout of PrPrintDataProc.
/// Needs the CUPS queues of cups/printers.conf (.ci/run starts cupsd with them).
/// </summary>
public class PrintCoreTests
{
    readonly string dir;

    public PrintCoreTests()
    {
        TestEnv.Installed();
        dir = TestEnv.NewFolder("print");
        File.Delete(TestEnv.IsdkIni);
    }

    /// <summary>
    /// A4 portrait is 827 × 1169 hundredths of an inch; each page's bounds 0,0 to 399,299 are
    /// inclusive, which makes a 400 × 300 page, as the fit-rectangle check shows.
    /// </summary>
    PrPrintControlData Job(int pages, int layout)
    {
        var data = new PrPrintControlData { PrinterName = "Office_Laser", LayoutCount = layout, IsThumbnail = true };
        data.PaperSizeInf = new PaperSize("A4", 827, 1169);
        for (int i = 0; i < pages; i++)
        {
            data.EmfFiles.Add(new PrPrintControlEmfFile(TestEnv.Emf(Path.Combine(dir, i + ".emf"), 0, 0, 399, 299)));
        }
        return data;
    }

    static string Settings(string printer)
    {
        return Path.Combine(PrPath.BaseFolder, printer + ".settings");
    }

    [Fact]
    public void PrintSavesDuplexModesAndAppliesInkSaverSettings()
    {
        // With no settings file, Print starts from the default reverse modes.
        File.Delete(Settings("Office_Laser"));
        // This value is seeded so the test can see Print clear PromptPerJob.
        PrAPI.WritePrivateProfileString(PrIS3Library.ISCI_SETTINGS_TEMPORARY, "PromptPerJob", "1", TestEnv.IsdkIni);
        PrPrintControlData data = Job(3, 1);
        data.DuplexFlag = true;
        data.SaveSettings = true;
        // Disabled, rate 40, the ink-jet method and no colour come out as Enabled 0, EconomizeRate
        // 40, SavingMethod 4 and MonochromeMode 1 in the temporary section.
        data.UserPrinterSetting = new PrUserPrinterSettings { Enabled = false, SaveRate = 40, SavingMethod = (int)PrIS3Library.SavingMethodType.InkJet, ColorFlag = false };
        string message = "";

        new PrPrintControl().Print(data, ref message);

        var saved = (PrPrinterSettings)PrSettingsParser.Load(typeof(PrPrinterSettings), "Office_Laser");
        // A duplex job with no chosen modes stores normal for each asserted combination.
        Assert.Equal(PrPrinterSettings.DuplexMode.normal, saved.PortraitLongSideReverseMode);
        Assert.Equal(PrPrinterSettings.DuplexMode.normal, saved.LandscapeShortSideReverseMode);
        Assert.Contains("<PortraitShortSideReverseMode>normal</PortraitShortSideReverseMode>", File.ReadAllText(Settings("Office_Laser")));
        string temp = PrIS3Library.ISCI_SETTINGS_TEMPORARY;
        Assert.Equal("0", TestEnv.Ini(temp, "Enabled", TestEnv.IsdkIni));
        Assert.Equal("40", TestEnv.Ini(temp, "EconomizeRate", TestEnv.IsdkIni));
        Assert.Equal("4", TestEnv.Ini(temp, "SavingMethod", TestEnv.IsdkIni));
        Assert.Equal("1", TestEnv.Ini(temp, "MonochromeMode", TestEnv.IsdkIni));
        Assert.Equal("", TestEnv.Ini(temp, "PromptPerJob", TestEnv.IsdkIni));
        // SaveSettings lands in the ISDK section, not the temporary one.
        Assert.Equal("1", TestEnv.Ini("ISDK", "SaveSettings", TestEnv.IsdkIni));
    }

    [Fact]
    public void PrintKeepsChosenReverseModesAndSimplexJobsLeaveThem()
    {
        var chosen = new PrPrinterSettings
        {
            PortraitLongSideReverseMode = PrPrinterSettings.DuplexMode.reverse,
            PortraitShortSideReverseMode = PrPrinterSettings.DuplexMode.normal,
            LandscapeLongSideReverseMode = PrPrinterSettings.DuplexMode.reverse,
            LandscapeShortSideReverseMode = PrPrinterSettings.DuplexMode.normal
        };
        // These reverse modes were chosen beforehand, and a duplex 2-up job must not overwrite
        // them.
        PrSettingsParser.Save(chosen, "Office_Laser");
        PrPrintControlData data = Job(3, 2);
        data.DuplexFlag = true;
        string message = "";
        new PrPrintControl().Print(data, ref message);
        Assert.Equal(PrPrinterSettings.DuplexMode.reverse, ((PrPrinterSettings)PrSettingsParser.Load(typeof(PrPrinterSettings), "Office_Laser")).PortraitLongSideReverseMode);

        // With defaults saved, a simplex job writes no reverse modes, so the default, disable,
        // stays.
        PrSettingsParser.Save(new PrPrinterSettings(), "Office_Laser");
        data = Job(3, 1);
        new PrPrintControl().Print(data, ref message);
        Assert.Equal(PrPrinterSettings.DuplexMode.disable, ((PrPrinterSettings)PrSettingsParser.Load(typeof(PrPrinterSettings), "Office_Laser")).PortraitLongSideReverseMode);
    }

    [Fact]
    public void PrinterListLeavesOutVirtualPrinters()
    {
        PrAPI.WritePrivateProfileString("SystemSetting", "EnablePrinterAbility", "1", TestEnv.AgentIni);
        // PrinterType 257 makes Remote_Jet both a network and an IS3-applicable printer, while 2
        // leaves Office_Laser as neither.
        PrAPI.WritePrivateProfileString("Remote_Jet", "PrinterType", "257", TestEnv.IsdkIni);
        PrAPI.WritePrivateProfileString("Office_Laser", "PrinterType", "2", TestEnv.IsdkIni);

        List<PrIS3Library.PrIS3PrinterInformation> list = PrIS3Library.EnumPrinters();

        // Exactly the two queues come back in no fixed order, hence the sort.
        Assert.Equal(new[] { "Office_Laser", "Remote_Jet" }, list.Select(p => p.PrinterName).OrderBy(n => n));
        var remote = list.Single(p => p.PrinterName == "Remote_Jet");
        Assert.True(remote.IsNetworkPrinter);
        Assert.True(remote.IsIS3Applicable);
        Assert.False(list.Single(p => p.PrinterName == "Office_Laser").IsNetworkPrinter);
        Assert.False(list.Single(p => p.PrinterName == "Office_Laser").IsIS3Applicable);
        // The applicable list keeps only the IS3-applicable printer.
        Assert.Equal(new[] { "Remote_Jet" }, PrIS3Library.EnumApplicablePrinters_SP().Select(p => p.PrinterName));
        PrAPI.WritePrivateProfileString("Office_Laser", "Enabled", "0", TestEnv.IsdkIni);
        Assert.Equal(new[] { "Remote_Jet" }, PrIS3Library.EnumEnabledPrinters_SP().Select(p => p.PrinterName));
        // A printer name with no queue makes the ability lookup throw.
        Assert.Throws<Exception>(() => PrPrintControl.GetPrinterAbilityEx("No_Such_Printer"));
    }

    [Fact]
    public void DefaultPrinterPrefersLastThenTarget()
    {
        Assert.Equal("Remote_Jet", PrIS3Library.GetDefaultPrinter("Remote_Jet"));
        PrIS3Library.SetTargetPrinter("Remote_Jet");
        Assert.Equal("Remote_Jet", PrIS3Library.GetTargetPrinter());
        // An empty last printer falls back to the target printer set above.
        Assert.Equal("Remote_Jet", PrIS3Library.GetDefaultPrinter(""));
        PrIS3Library.SetTargetPrinter("Gone");
        // When neither the given name nor the target exists, the system default printer from
        // PrinterSettings is returned.
        Assert.Equal(new PrinterSettings().PrinterName, PrIS3Library.GetDefaultPrinter("Gone too"));
    }

    [Fact]
    public void SettingsGoThroughTheSdk()
    {
        string p = "Office_Laser";
        // Laser is stored as raw 2 in the SDK ini and read back as Laser.
        PrIS3Library.SetSavingMethod(p, (int)PrIS3Library.SavingMethodType.Laser);
        Assert.Equal("2", TestEnv.Ini(p, "SavingMethod", TestEnv.IsdkIni));
        Assert.Equal((int)PrIS3Library.SavingMethodType.Laser, PrIS3Library.GetSavingMethod(p));

        // Raw 1 reads back as Auto, and raw GDIPlusTiling converts to InkJetPhoto, so raw and
        // public values are mapped rather than copied.
        PrAPI.WritePrivateProfileString(p, "SavingMethod", "1", TestEnv.IsdkIni);
        Assert.Equal((int)PrIS3Library.SavingMethodType.Auto, PrIS3Library.GetSavingMethod(p));
        Assert.Equal(PrIS3Library.SavingMethodType.InkJetPhoto, PrIS3Library.ConvertSavingMethodFromRaw(PrIS3Library.SavingMethodTypeRaw.GDIPlusTiling));

        // For PrinterType 3 the rate is not written: GetEconomizeRate gives 0 and the key stays
        // empty.
        PrAPI.WritePrivateProfileString(p, "PrinterType", "3", TestEnv.IsdkIni);
        PrIS3Library.SetEconomizeRate(p, 10);
        Assert.Equal(0, PrIS3Library.GetEconomizeRate(p));
        Assert.Equal("", TestEnv.Ini(p, "EconomizeRate", TestEnv.IsdkIni));
    }

    [Fact]
    public void SdkNotInstalled()
    {
        // Installed set to 0 in the ISDK section marks the SDK as absent.
        PrAPI.WritePrivateProfileString("ISDK", "Installed", "0", TestEnv.IsdkIni);
        Assert.False(PrIS3Library.InkSaverInstalled());
        PrIS3Library.SetEnablePrinter(PrIS3Library.ISCI_SETTINGS_ALL, false);
        // With the SDK absent, GetInkSaverEnabled still answers true, while IsEnabledPrinter
        // answers false and the target printer is empty.
        Assert.True(PrIS3Library.GetInkSaverEnabled("Office_Laser"));
        Assert.False(PrIS3Library.IsEnabledPrinter("Office_Laser"));
        Assert.Equal("", PrIS3Library.GetTargetPrinter());
        // SetLogMaxDay throws instead of writing, and its message holds the asserted text.
        Assert.Contains("最大日数", Assert.Throws<Exception>(() => PrIS3Library.SetLogMaxDay(5)).Message);
        Assert.False(PrIS3Library.IsIS3Applicable("Office_Laser"));
    }

    [Fact]
    public void PredefinedListFromAppDefaultAndPredefined()
    {
        // GetPredefinedList reads AppDefault.xml and Predefined.xml from this per-user folder; the
        // finally block deletes the whole SoftwareImaging tree again.
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoftwareImaging", "InkSaver", "1");
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllText(Path.Combine(folder, "AppDefault.xml"), "<Apps><InkSavingSetting ExeName=\"WORD.EXE\" UseInkSaver=\"False\" InkLevel=\"50\"/></Apps>");
            File.WriteAllText(Path.Combine(folder, "Predefined.xml"), "<List><InkSavingSetting Name=\"Draft\" InkLevel=\"10\"/></List>");
            bool found;
            // The exe name is matched without regard to case, so word.exe finds WORD.EXE.
            List<XElement> list = PrIS3Library.GetPredefinedList("word.exe", out found).ToList();
            Assert.True(found);
            // Two fixed entries, the printer's and the application's standard setting, come before
            // the entries of Predefined.xml.
            Assert.Equal(new[] { "プリンタの標準設定", "アプリケーションの標準設定", "Draft" }, list.Select(e => (string)e.Attribute("Name")));
            // The application entry takes InkLevel 50 from the matching AppDefault.xml line.
            Assert.Equal("50", (string)list[1].Attribute("InkLevel"));

            list = PrIS3Library.GetPredefinedList("excel.exe", out found).ToList();
            Assert.False(found);
            // With no match, the application entry falls back to InkLevel 25 with the ink saver
            // on.
            Assert.Equal("25", (string)list[1].Attribute("InkLevel"));
            Assert.Equal("True", (string)list[1].Attribute("UseInkSaver"));
        }
        finally
        {
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoftwareImaging"), true);
        }
    }

    [Fact]
    public void CellsOfOneTwoAndFourUp()
    {
        PrPrintControlData data = Job(4, 1);
        // With no metafile path, each rectangle fills its whole cell, as the asserted sizes show.
        data.EmfFiles.ForEach(e => e.path = null);
        var proc = new PrPrintDataProc(data, PrUnitType.PerInch);
        Assert.False(proc.Landscape);
        // One-up portrait leaves a margin of 2 on each side: 827 − 4 = 823 wide and 1169 − 4 =
        // 1165 high.
        Assert.Equal(new RectangleF(2, 2, 823, 1165), proc.GetEmfRectangle(0, 0, true));

        data.LayoutCount = 2;
        // Two-up turns the sheet: 1165 across split in two gives 582.5 per cell, and the second
        // cell starts at 2 + 582.5 = 584.5.
        proc = new PrPrintDataProc(data, PrUnitType.PerInch);
        Assert.True(proc.Landscape);
        Assert.Equal(new RectangleF(2, 2, 582.5f, 823), proc.GetEmfRectangle(0, 0, true));
        Assert.Equal(new RectangleF(584.5f, 2, 582.5f, 823), proc.GetEmfRectangle(1, 1, true));

        data.LayoutCount = 4;
        data.IsAlloc4Horizontal = true;
        // Four-up stays portrait with cells of 411.5 × 582.5; horizontal allocation puts the
        // second cell to the right and the third below, and vertical allocation does the reverse.
        proc = new PrPrintDataProc(data, PrUnitType.PerInch);
        Assert.False(proc.Landscape);
        Assert.Equal(new PointF(413.5f, 2), proc.GetEmfRectangle(1, 1, true).Location);
        Assert.Equal(new PointF(2, 584.5f), proc.GetEmfRectangle(2, 2, true).Location);
        // The same proc gives new positions after the flag changes, so the flag is read from the
        // data on each call.
        data.IsAlloc4Horizontal = false;
        Assert.Equal(new PointF(2, 584.5f), proc.GetEmfRectangle(1, 1, true).Location);
        Assert.Equal(new PointF(413.5f, 2), proc.GetEmfRectangle(2, 2, true).Location);
        // A first argument of 7 on a 4-up sheet still lands in a cell, the bottom-right one.
        Assert.Equal(new PointF(413.5f, 584.5f), proc.GetEmfRectangle(7, 3, true).Location);

        data.Landscape = true;
        data.LayoutCount = 1;
        Assert.True(new PrPrintDataProc(data, PrUnitType.PerInch).Landscape);
    }

    [Fact]
    public void PagesKeepAspectRatioAndTurnWithAngle()
    {
        PrPrintControlData data = Job(2, 1);
        var proc = new PrPrintDataProc(data, PrUnitType.PerInch);
        var size = new Metafile(data.EmfFiles[0].path).Size;
        RectangleF r = proc.GetEmfRectangle(0, 0, true);
        Assert.Equal(823f, r.Width);
        Assert.Equal(823f * size.Height / size.Width, r.Height, 2);
        // Fitted to the width, the page is centred vertically in its 1165-high cell.
        Assert.Equal(2 + (1165 - r.Height) / 2, r.Y, 2);

        // A 90° angle swaps the ratio, so the height becomes 823 × width ÷ height.
        data.EmfFiles[1].angle = 90;
        r = proc.GetEmfRectangle(0, 1, true);
        Assert.Equal(823f, r.Width);
        Assert.Equal(823f * size.Width / size.Height, r.Height, 2);

        // For the rectangle 10,20,100,50 (right 110, bottom 70), 90° puts the first point at the
        // top-right corner and 270° puts it at the bottom-left.
        Assert.Equal(new[] { new PointF(110, 20), new PointF(110, 70), new PointF(10, 20) }, PrPrintDataProc.GetEmfOutPoints(new RectangleF(10, 20, 100, 50), 90));
        Assert.Equal(new[] { new PointF(10, 70), new PointF(10, 20), new PointF(110, 70) }, PrPrintDataProc.GetEmfOutPoints(new RectangleF(10, 20, 100, 50), 270));

        data.FixedAspectRatio = false;
        // Without the fixed ratio, the page is stretched to the full cell.
        Assert.Equal(new SizeF(823, 1165), proc.GetEmfRectangle(0, 0, true).Size);

        string fit = TestEnv.Emf(Path.Combine(dir, "fit.emf"), 10, 20, 409, 319);
        // The bounds are inclusive: 409 − 10 + 1 = 400 and 319 − 20 + 1 = 300.
        Assert.Equal(new RectangleF(10, 20, 400, 300), PrPrintDataProc.GetFitDrawRectFromEmfFile(fit));
    }

    [Fact]
    public void BookletOrderSkipsDisabledPagesAndPadsBlanks()
    {
        // Five pages pad out to eight slots, with the blanks shown as -1; four pages fill the
        // slots exactly, and zero pages give none.
        Assert.Equal(new[] { -1, 0, 1, -1, -1, 2, 3, 4 }, PrPrintDataProc.GetBookletPageIndexies(5));
        Assert.Equal(new[] { 3, 0, 1, 2 }, PrPrintDataProc.GetBookletPageIndexies(4));
        Assert.Empty(PrPrintDataProc.GetBookletPageIndexies(0));

        var pages = Enumerable.Range(0, 6).Select(i => new PrPrintControlEmfFile("p" + i)).ToList();
        pages[1].isPrint = false;
        pages[4].isPrint = false;
        Assert.Equal(4, PrPrintDataProc.GetPrintEmfCount(pages));
        // Pages 1 and 4 are skipped, so the printable pages 0, 2, 3 and 5 take the places of 0 to
        // 3 in the four-page order 3, 0, 1, 2, giving 5, 0, 2, 3.
        Assert.Equal(new[] { 5, 0, 2, 3 }, PrPrintDataProc.GetBookletPageIndexies(pages));
    }

    [Fact]
    public void BordersAndBadUnits()
    {
        PrPrintControlData data = Job(4, 2);
        data.EmfFiles.ForEach(e => e.path = null);
        data.BorderLineFlag = 2;
        var proc = new PrPrintDataProc(data, PrUnitType.PerInch);
        // With flag 2 on a 2-up sheet, there is one line per cell, each starting at its cell's
        // top-left corner.
        List<PrLinePoint> lines = proc.GetBorderLines();
        Assert.Equal(2, lines.Count);
        Assert.Equal(new PointF(2, 2), lines[0].startPoint);
        Assert.Equal(new PointF(584.5f, 2), lines[1].startPoint);
        data.BorderLineFlag = 0;
        Assert.Empty(proc.GetBorderLines());

        // One page on a landscape 8-up sheet: the divider closes the first row, a quarter down.
        data.LayoutCount = 8;
        data.Landscape = true;
        data.BorderLineFlag = 1;
        lines = new PrPrintDataProc(data, PrUnitType.PerInch).GetBorderLines(1);
        Assert.Equal(lines[1].endPoint.Y, lines[0].startPoint.Y);

        // PrPrintDataProc accepts neither Unknown nor Pixel units, though PrDrawPreview takes
        // Pixel.
        Assert.Throws<Exception>(() => new PrPrintDataProc(data, PrUnitType.Unknown));
        Assert.Throws<Exception>(() => new PrPrintDataProc(data, PrUnitType.Pixel));
    }
}
