/*
 * Exercises ExpansionPackManager against a running Client that serves pack files: downloads that
 * succeed or fail the md5 check, stopping and restarting, installing into the assets, and the
 * record.xml file that carries pack states into new managers. Tests build managers with
 * NewManager, collect DownloadEndEvent results with Ends, and pump frames with RunUntil, since
 * results only show up as the client runs frames. As the assertions show, good downloads, bad
 * fails its md5, big runs long enough to be stopped when serving is slowed, and nope is not
 * configured.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Downloader;
using Xunit;

// ExpansionPackManager.Instance lives for the whole run, so each test sets up the states it needs.
public class PackTests
{
    /// <summary>
    /// NewManager deletes this record to start with no pack states, and the record tests write it
    /// by hand.
    /// </summary>
    static readonly string Record = Path.Combine(Client.Assets, "expack", "record.xml");

    // A manager as a new start makes it, reading record.xml (none with noRecord).
    static ExpansionPackManager NewManager(bool noRecord = false)
    {
        if (noRecord && File.Exists(Record))
        {
            File.Delete(Record);
        }
        // Passing true lets Activator call a non-public parameterless constructor, so each call
        // yields a manager separate from ExpansionPackManager.Instance that reads whatever record
        // is on disk at that moment.
        return (ExpansionPackManager)Activator.CreateInstance(typeof(ExpansionPackManager), true);
    }

    // The download ends as "id bSucceeded", each with whether it came on the main (test) thread.
    static List<string> Ends(ExpansionPackManager manager)
    {
        List<string> ends = new List<string>();
        int main = Thread.CurrentThread.ManagedThreadId;
        // Each entry reads like "good True True": the pack id, whether the download succeeded, and
        // whether the event was raised on the thread that called Ends, which is also the thread
        // that runs client.Run.
        manager.DownloadEndEvent += (s, e) => ends.Add(e.id + " " + e.bSucceeded + " " + (Thread.CurrentThread.ManagedThreadId == main));
        return ends;
    }

    static void RunUntil(Client client, Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Each pass runs one frame so work handed back to the main thread can finish, then sleeps
        // so the download can progress; 30 seconds is the cap.
        while (!done() && watch.ElapsedMilliseconds < 30000)
        {
            client.Run(1);
            Thread.Sleep(5);
        }
        // Checked again after the loop so a timeout fails the test instead of returning quietly.
        Assert.True(done());
    }

    static DownloadTaskStatus Status(ExpansionPackManager manager, string id)
    {
        DownloadTaskInfo info;
        // Fails the test when the manager holds no download task for the id.
        Assert.True(manager.GetDownloadingInfo(id, out info));
        return info.status;
    }

    [Fact]
    public void AConfiguredPackDownloadsAndItsRecordSurvivesANewManager()
    {
        using (Client client = new Client(""))
        {
            client.Run(1);
            // Deleting the record first makes good start from None even when an earlier test left
            // it downloaded.
            ExpansionPackManager manager = NewManager(true);
            List<string> ends = Ends(manager);
            // An id with no configured pack is Missing and cannot be started, while a configured
            // pack never downloaded is None.
            Assert.Equal(ExpansionPackStateType.Missing, manager.GetPackStateType("nope"));
            Assert.False(manager.StartDownload("nope"));
            Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("good"));

            Assert.True(manager.StartDownload("good"));
            RunUntil(client, () => ends.Count > 0);
            Assert.Equal(new[] { "good True True" }, ends);
            Assert.Equal(ExpansionPackStateType.Downloaded, manager.GetPackStateType("good"));
            // The saved pack file must match byte for byte what the client serves at /good.zip.
            Assert.Equal(Client.Served["/good.zip"], File.ReadAllBytes(manager.MakePackFilePath("good")));
            // Finished: neither started again nor paused, and no error.
            DownloadTaskStatus status = Status(manager, "good");
            Assert.Equal(DownloadTaskStatus.Finished, status);
            Assert.False(status.CanStart() || status.CanPause() || status.HasError());
            Assert.False(manager.StartDownload("good"));
            // A fresh manager reads record.xml, so Downloaded must have been written there by the
            // download.
            Assert.Equal(ExpansionPackStateType.Downloaded, NewManager().GetPackStateType("good"));
        }
    }

    [Fact]
    public void AWrongMd5EndsInFailureAndThePackStaysNone()
    {
        using (Client client = new Client(""))
        {
            client.Run(1);
            // The record is kept here; a failed download never writes one, so bad stays None
            // either way.
            ExpansionPackManager manager = NewManager();
            List<string> ends = Ends(manager);
            Assert.True(manager.StartDownload("bad"));
            RunUntil(client, () => ends.Count > 0);
            Assert.Equal(new[] { "bad False True" }, ends);
            Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("bad"));

            DownloadTaskInfo info;
            Assert.True(manager.GetDownloadingInfo("bad", out info));
            Assert.Equal(DownloadTaskStatus.Failed, info.status);
            Assert.True(info.status.HasError() && info.status.CanStart() && !info.status.CanPause());
            // The failure removes the partial temp file and never creates the pack file.
            Assert.False(File.Exists(info.localPath));
            Assert.False(File.Exists(manager.MakePackFilePath("bad")));
            Assert.Equal(ExpansionPackStateType.None, NewManager().GetPackStateType("bad"));
            // A failed download may start again.
            Assert.True(manager.StartDownload("bad"));
            RunUntil(client, () => ends.Count > 1);
            Assert.Equal("bad False True", ends[1]);
        }
    }

    [Fact]
    public void StopDownloadPausesARunningDownloadAndStartDownloadStartsItAgain()
    {
        using (Client client = new Client(""))
        {
            client.Run(1);
            ExpansionPackManager manager = NewManager(true);
            List<string> ends = Ends(manager);
            ExpansionPackInfo pack;
            // The configured md5 and url are read to check what the download task copied from
            // them.
            Assert.True(manager.FindPackInfo("big", out pack));
            try
            {
                // Slowing the served bytes keeps big downloading long enough to be stopped;
                // ServeDelay is static, so the finally block sets it back for other tests.
                Client.ServeDelay = 10;
                Assert.True(manager.StartDownload("big"));
                DownloadTaskInfo info;
                Assert.True(manager.GetDownloadingInfo("big", out info));
                Assert.Equal(pack.md5, info.md5);
                Assert.Equal(pack.url, info.url);
                // The temp file is named by the pack's md5 inside the manager's temp directory.
                Assert.Equal(Path.Combine(manager.GetDownloadTempDir(), pack.md5), info.localPath);
                Assert.True(info.status.CanPause() && !info.status.CanStart() && !info.status.HasError());
                Assert.False(manager.StartDownload("big"));
                // Bytes on disk show the download is under way before it is stopped.
                RunUntil(client, () => File.Exists(info.localPath) && new FileInfo(info.localPath).Length > 0);
                Assert.Equal(DownloadTaskStatus.Downloading, Status(manager, "big"));

                Assert.True(manager.StopDownload("big"));
                // Stopping puts the task back to Null and deletes the partial file, and a second
                // stop returns false.
                Assert.Equal(DownloadTaskStatus.Null, Status(manager, "big"));
                Assert.False(File.Exists(info.localPath));
                Assert.False(manager.StopDownload("big"));
                // Five more frames pass without any end event, so a stop raises no
                // DownloadEndEvent.
                client.Run(5);
                Assert.Empty(ends);
                Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("big"));

                Client.ServeDelay = 0;
                Assert.True(manager.StartDownload("big"));
                RunUntil(client, () => ends.Count > 0);
                Assert.Equal(new[] { "big True True" }, ends);
                Assert.Equal(ExpansionPackStateType.Downloaded, manager.GetPackStateType("big"));
            }
            finally
            {
                Client.ServeDelay = 0;
            }
        }
    }

    [Fact]
    public void ADownloadedPackInstallsIntoTheAssetsUnlessSepFileIsOnAndDownloadsAgainOnceCleared()
    {
        using (Client client = new Client(""))
        {
            client.Run(1);
            // The shared Instance keeps its states between tests, so installs are cleared first
            // and good is downloaded only when nothing has left it Downloaded.
            ExpansionPackManager manager = ExpansionPackManager.Instance;
            Assert.True(manager.ClearInstalledExpansionPack());
            if (manager.GetPackStateType("good") == ExpansionPackStateType.None)
            {
                Assert.True(manager.StartDownload("good"));
                RunUntil(client, () => manager.GetPackStateType("good") == ExpansionPackStateType.Downloaded);
            }
            string installed = Path.Combine(Client.Assets, "data", "pack.txt");
            // Removing the installed file first means the later read proves this install wrote it.
            File.Delete(installed);
            string packFile = manager.MakePackFilePath("good");

            // With SepFile on the install is refused at once: an error is logged and no pack
            // becomes the installing one.
            client.Scene.Entry.SepFile = true;
            manager.StartInstallPackInGame("good");
            client.Run(3);
            Assert.Contains("[Error] Cannot install expansion pack while SepFile option is on", client.Output);
            Assert.Null(manager.GetInstallingPackid());
            client.Scene.Entry.SepFile = false;

            // A pack file that cannot be unzipped fails the install and frees its slot.
            File.Move(packFile, packFile + ".aside");
            manager.StartInstallPackInGame("good");
            RunUntil(client, () => manager.GetInstallingPackid() == null);
            Assert.Contains("[Error] Install expansion pack good failed", client.Output);
            Assert.Equal(ExpansionPackStateType.Downloaded, manager.GetPackStateType("good"));
            File.Move(packFile + ".aside", packFile);

            manager.StartInstallPackInGame("good");
            // The install runs across frames, so right after the start good is the installing
            // pack.
            Assert.Equal("good", manager.GetInstallingPackid());
            RunUntil(client, () => manager.GetInstallingPackid() == null);
            Assert.Equal(ExpansionPackStateType.Installed, manager.GetPackStateType("good"));
            Assert.Equal("from the pack", File.ReadAllText(installed));
            // A finished install deletes the downloaded pack file and records Installed for a new
            // manager.
            Assert.False(File.Exists(packFile));
            Assert.Equal(ExpansionPackStateType.Installed, NewManager().GetPackStateType("good"));

            Assert.True(manager.ClearInstalledExpansionPack());
            Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("good"));
            Assert.Equal(ExpansionPackStateType.None, NewManager().GetPackStateType("good"));

            // Regression: the finished download task of the cleared pack refused to start again.
            List<string> ends = Ends(manager);
            // A pack cleared after a finished download must download again, ending once with
            // success on the main thread.
            Assert.True(manager.StartDownload("good"));
            RunUntil(client, () => ends.Count > 0);
            Assert.Equal(new[] { "good True True" }, ends);
            Assert.Equal(ExpansionPackStateType.Downloaded, manager.GetPackStateType("good"));
            Assert.Equal(Client.Served["/good.zip"], File.ReadAllBytes(packFile));
        }
    }

    [Fact]
    public void TheRecordFileGivesTheStatesAndABadOneDropsEveryRecord()
    {
        using (Client client = new Client(""))
        {
            client.Run(1);
            Directory.CreateDirectory(Path.GetDirectoryName(Record));
            // As the assertions show, state 1 reads as Installed and state 0 as Downloaded, and a
            // pack without an item is None.
            File.WriteAllText(Record, "<expansion_pack_record><item id=\"good\" state=\"1\"/><item id=\"big\" state=\"0\"/></expansion_pack_record>");
            ExpansionPackManager manager = NewManager();
            Assert.Equal(ExpansionPackStateType.Installed, manager.GetPackStateType("good"));
            Assert.Equal(ExpansionPackStateType.Downloaded, manager.GetPackStateType("big"));
            Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("bad"));
            // Only packs without a record are queued, not started.
            DownloadTaskInfo info;
            Assert.False(manager.GetDownloadingInfo("good", out info) || manager.GetDownloadingInfo("big", out info));
            Assert.Equal(DownloadTaskStatus.Null, Status(manager, "bad"));
            // A Downloaded pack cannot be started.
            Assert.False(manager.StartDownload("big"));

            Assert.True(manager.ClearInstalledExpansionPack());
            // A pack installed before this start is queued again once cleared.
            Assert.Equal(DownloadTaskStatus.Null, Status(manager, "good"));
            // After clearing, the record is rewritten holding only the Downloaded pack, in exactly
            // this layout.
            Assert.Equal("<expansion_pack_record>\n<item id=\"big\"\nstate=\"0\"/>\n</expansion_pack_record>\n", File.ReadAllText(Record));

            // One record is cut off mid-tag and one has an item without a state; with either, no
            // record survives, so good and big read None and good has a Null task.
            foreach (string bad in new[] { "<expansion_pack_record><item id=\"big\"", "<expansion_pack_record><item id=\"good\" state=\"1\"/><item id=\"big\"/></expansion_pack_record>" })
            {
                File.WriteAllText(Record, bad);
                manager = NewManager();
                Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("good"));
                Assert.Equal(ExpansionPackStateType.None, manager.GetPackStateType("big"));
                Assert.Equal(DownloadTaskStatus.Null, Status(manager, "good"));
            }
            // Between them the two bad records log both errors.
            Assert.Contains("[Error] XmlSyntaxException", client.Output);
            Assert.Contains("[Error] NullReferenceException", client.Output);
            File.Delete(Record);
        }
    }
}
