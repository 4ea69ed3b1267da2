/*
 * Exercises the viewer-side helpers on their own: reading /KEY=value switches from an argument
 * array, the page queue of one EMF job folder with its finalize check, the list of job folders
 * already handled, and the defaults of the bound printer-settings objects.
 */
using Intercom.SuperPrint;
using Xunit;

/// <summary>The viewer's classes that take the driver's command lines and queue its pages.</summary>
public class ViewerTests
{
    public ViewerTests()
    {
        TestEnv.Installed();
    }

    [Fact]
    public void CommandLineValues()
    {
        // The first element is the program name, and /C appears three times; the first one, /C=3,
        // is the one returned.
        string[] args = { "MPEViewer.exe", "/P=\"C:\\EMF\\job 1\\000000.emf\"", "/C=3", "/c=9", "/C=4", "=x", "/PRNAME=" };
        Assert.Equal("C:\\EMF\\job 1\\000000.emf", SuperPrintViewerCommon.AnalyzeCommandLine(args, "/P"));
        Assert.Equal("3", SuperPrintViewerCommon.AnalyzeCommandLine(args, "/C"));
        Assert.Equal("", SuperPrintViewerCommon.AnalyzeCommandLine(args, "/PRNAME"));
        Assert.Null(SuperPrintViewerCommon.AnalyzeCommandLine(args, "/M"));
        Assert.Null(SuperPrintViewerCommon.AnalyzeCommandLine(args, ""));
        // A single quote character comes back unstripped.
        Assert.Equal("\"", SuperPrintViewerCommon.AnalyzeCommandLine(new[] { "/F=\"" }, "/F"));
    }

    [Fact]
    public void QueuedPagesAreOrderedAndFinalizedByCount()
    {
        var queue = new PrCommandQueue("/emf/job");
        Assert.False(queue.IsRegistThumbnail());
        queue.SetPageItem("/emf/job/000001.emf");
        queue.SetPageItem("/emf/job/000002.emf");
        // SetPageItem returns the new item's index, so the third item added gives 2.
        Assert.Equal(2, queue.SetPageItem("/emf/job/000000.emf"));
        Assert.True(queue.IsRegistThumbnail());

        // HandlingFileList takes the pages from the last index down: the first page first.
        Assert.Equal(new[] { 0, 1, 2 }, new[] { queue.GetQueuePageNum(2), queue.GetQueuePageNum(1), queue.GetQueuePageNum(0) });

        // Finalizing needs PageNum to equal the queued count and DataDir to be set; 4 against 3
        // items fails again.
        Assert.False(queue.IsOKFinalize());
        queue.PageNum = 3;
        Assert.False(queue.IsOKFinalize());
        queue.DataDir = true;
        Assert.True(queue.IsOKFinalize());
        queue.PageNum = 4;
        Assert.False(queue.IsOKFinalize());

        queue.DeletePageItem(2);
        // Index 7 is past the end and changes nothing, which leaves two items.
        queue.DeletePageItem(7);
        Assert.Equal(2, queue.GetPageItemCount());
        queue.SetPageItem("/emf/job/cover.emf");
        // A file name that is not a page number gives -1, and that item sits at index 0.
        Assert.Equal(-1, queue.GetQueuePageNum(0));
    }

    [Fact]
    public void ProcessedJobsAreRecognised()
    {
        var processed = new PrProcessedList();
        Assert.False(processed.IsProcessedID("/emf/job"));
        processed.ProcessedList.Add("/emf/job");
        Assert.True(processed.IsProcessedID("/emf/job"));
        // Matching is case-sensitive.
        Assert.False(processed.IsProcessedID("/EMF/job"));
    }

    [Fact]
    public void PrinterSettingsReadBeforeAnyAreLoaded()
    {
        var bound = new PrPrinterSettingsObject();
        Assert.Equal(25, bound.PSPrinterSettings.EconomizeRate);
        // Both settings objects give a rate of 25 before anything is loaded.
        Assert.Equal(25, new PrUserPrinterSettingsObject().UserPrinterSettings.SaveRate);
    }
}
