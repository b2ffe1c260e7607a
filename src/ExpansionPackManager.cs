/*
 * Tracks optional expansion packs through download, install and cleanup, and persists which packs
 * are downloaded or installed in an XML record under the assets path. The constructor loads the
 * pack list and the record, then queues a download task keyed by md5 for each pack with no record.
 * When DownloadManager's TaskEndEvent reports a finished task, the file is moved into the pack
 * directory, the record is saved and DownloadEndEvent is posted through MainThreadTask.
 * StartInstallPackInGame hands a downloaded pack to the patcher, and OnInstallSucceeded or
 * OnInstallFailed closes the install. m_lock guards the record map across threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

using Downloader;
using UnityEngine;
using PatcherSpace;


public class ExpansionPackManager
{
    /// <summary>
    /// 下载资源包成功或失败的事件参数
    /// </summary>
    public class DownloadEndEventArgs : EventArgs
    {
        // id 是下载成功或失败的资源的id
        public readonly string id;
        /// <summary>
        /// True only when the download finished and the file was moved and recorded; a failed
        /// download and a failed move both give false.
        /// </summary>
        public readonly bool bSucceeded;

        public DownloadEndEventArgs(string id, bool bSucceeded)
        {
            this.id = id;
            this.bSucceeded = bSucceeded;
        }
    }

    /// <summary>
    /// 资源包下载完成（成功或失败时）触发此事件
    /// </summary>
    public event EventHandler<DownloadEndEventArgs> DownloadEndEvent;

    // 资源包的信息
    private ExpansionPackInfo[] m_allInfo;
    // 所有的外部资源包的状态的记录(下载完成/安装完成），通过 LoadRecord 加载
    private Dictionary<string, ExpansionPackRecord> m_packRecordMap = new Dictionary<string, ExpansionPackRecord>();
    // 资源的根目录
    private string m_assetsPath;
    // 记录哪个资源包正在安装，为 null 表示当前没有安装
    private string m_installingPackId = null;
    // 管理下载任务
    private DownloadManager m_downloadManager;

    // 保护 m_packRecordMap 的线程数据安全
    private object m_lock = new object();

    /// <summary>
    /// Runs once, from the static field initializer. The record is loaded before the loop so that
    /// packs already downloaded or installed are not queued again.
    /// </summary>
    private ExpansionPackManager()
    {
        m_assetsPath = EntryPointParam.AssetsPath;
        m_downloadManager = new DownloadManager(GetDownloadTempDir());
        m_downloadManager.TaskEndEvent += OnDownloadTaskEnd;

        m_allInfo = PlatformConfig.GetExpansionPackInfoList();
        LoadRecord();

        // 检查是否有需要下载的资源包，如果有就加入下载任务
        foreach (ExpansionPackInfo info in m_allInfo) {
            ExpansionPackRecord rec;
            // Any record, Downloaded or Installed, means no download is needed. Each remaining
            // pack is queued by md5, the key that FindTask, StartTask, PauseTask and the end
            // handler also use.
            if (!m_packRecordMap.TryGetValue(info.id, out rec)) {
                m_downloadManager.AddTask(info.md5, info.url);
            }
        }
    }

    private static ExpansionPackManager m_instance = new ExpansionPackManager();

    /// <summary>
    /// 全局唯一实例
    /// </summary>
    public static ExpansionPackManager Instance {
        get { return m_instance; }
    }

    /// <summary>
    /// 仅仅是用于把此过程中的资源加载到内存
    /// </summary>
    public void Touch()
    {
        // The empty lock does nothing itself. Calling Touch goes through Instance, which makes the
        // static initializer run the constructor if it has not run yet.
        lock (m_lock) {
        }
    }

    /// <summary>
    /// 下载好的资源包的台存放地（解压前）
    /// </summary>
    public string GetDownloadedDir()
    {
        // For an assets path A this gives A/expack/pack with the platform separator; the nested
        // Combine builds the two levels.
        return Path.Combine(m_assetsPath, Path.Combine("expack", "pack"));
    }

    /// <summary>
    /// 下载过程中的临时存放目录
    /// </summary>
    public string GetDownloadTempDir()
    {
        return Path.Combine(m_assetsPath, Path.Combine("expack", "temp"));
    }

    /// <summary>
    /// 记录已下载资源包的状态的文件的路径（绝对路径）
    /// </summary>
    private string GetRecordFilePath()
    {
        return Path.Combine(m_assetsPath, Path.Combine("expack", "record.xml"));
    }

    private static void CreateDirectoryForFile(string filePath)
    {
        // Creates each missing directory on the path and does nothing when they already exist.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
    }

    /// <summary>
    /// 资源包在 GetDownloadedDir() 返回的目录下面的下载路径
    /// </summary>
    public string MakePackFilePath(string packId)
    {
        // The pack id is used directly as the file name, and CleanDownloadedDir relies on this to
        // map files back to packs.
        return Path.Combine(GetDownloadedDir(), packId);
    }

    /// <summary>
    /// 已下载的资源包的状态（解压过/没有解压过，只记录已下载完成的）
    /// </summary>
    enum ExpansionPackRecordState
    {
        /// <summary>
        /// Stored in the record file as its integer value, so Downloaded is 0 and Installed is 1.
        /// </summary>
        Downloaded,
        Installed,
    };

    struct ExpansionPackRecord
    {
        public readonly ExpansionPackRecordState state;

        public ExpansionPackRecord(ExpansionPackRecordState state)
        {
            this.state = state;
        }
    };

    // 从 GetRecordFilePath() 读取已下载资源包的状态（解压过/没有解压过）
    // 记录存放在 m_packRecordMap
    private bool LoadRecord()
    {
        lock (m_lock) {
            // The map is cleared first, so when no record file exists it ends empty and the load
            // still counts as a success.
            m_packRecordMap.Clear();
            if (!File.Exists(GetRecordFilePath())) {
                return true;
            }

            try {
                SecurityElement root = SecurityElement.FromString(File.ReadAllText(GetRecordFilePath()));
                if (root != null && root.Children != null) {
                    foreach (SecurityElement ele in root.Children) {
                        // An item without an id or state attribute makes ToString throw
                        // NullReferenceException, which is caught below and fails the whole load.
                        // Example: <item id="p1" state="1"/> becomes a record for p1 in state
                        // Installed.
                        string id = ele.Attributes["id"].ToString();
                        int recState = Convert.ToInt32(ele.Attributes["state"].ToString());
                        // Indexer assignment means that when an id is repeated, the last item's
                        // state wins.
                        m_packRecordMap[id] = new ExpansionPackRecord((ExpansionPackRecordState)recState);
                    }
                }
                return true;
            } catch (IOException e) {
                // Each failure discards what was partly read, so the map is either fully loaded or
                // empty.
                m_packRecordMap.Clear();
                Debug.LogException(e);
                return false;
            } catch (XmlSyntaxException e) {
                m_packRecordMap.Clear();
                Debug.LogException(e);
                return false;
            } catch (NullReferenceException e) {
                m_packRecordMap.Clear();
                Debug.LogException(e);
                return false;
            }
        }
    }

    // 把 m_packRecordMap 写入到 GetRecordFilePath() 指向的文件中，保存到磁盘方便之后使用
    private bool SaveRecord()
    {
        // The XML is built and written under the lock, so an older snapshot never overwrites a
        // newer one: one item element per record, under expansion_pack_record.
        SecurityElement root = new SecurityElement("expansion_pack_record");
        lock (m_lock) {
            foreach (var pair in m_packRecordMap) {
                string id = pair.Key;
                ExpansionPackRecord rec = pair.Value;
                SecurityElement ele = new SecurityElement("item");
                root.AddChild(ele);
                ele.AddAttribute("id", id);
                ele.AddAttribute("state", ((int)rec.state).ToString());
            }

            try {
                // The expack directory may not exist yet when the first save happens.
                CreateDirectoryForFile(GetRecordFilePath());
                File.WriteAllText(GetRecordFilePath(), root.ToString());
            } catch (IOException e) {
                Debug.LogException(e);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 资源包的列表，每一个元素字定义了资源的 url, md5 等
    /// </summary>
    /// <value>The pack info list.</value>
    public ExpansionPackInfo[] PackInfoList {
        get { return m_allInfo; }
    }

    /// <summary>
    /// 通过资源包 id 查找资源包的信息
    /// </summary>
    public bool FindPackInfo(string packId, out ExpansionPackInfo info)
    {
        // Linear search; when ids are duplicated, the first entry wins.
        foreach (ExpansionPackInfo i in PackInfoList) {
            if (i.id == packId) {
                info = i;
                return true;
            }
        }

        info = default(ExpansionPackInfo);
        return false;
    }

    /// <summary>
    /// 资源包的当前状态
    /// </summary>
    /// <returns>The state type.</returns>
    /// <param name="packId">Pack identifier.</param>
    public ExpansionPackStateType GetPackStateType(string packId)
    {
        ExpansionPackInfo info = default(ExpansionPackInfo);
        // Gives Missing when the id is not in the pack list, Downloaded or Installed from the
        // record, and None when the pack is listed but has no record. None is the only state
        // StartDownload accepts.
        if (!FindPackInfo(packId, out info)) {
            return ExpansionPackStateType.Missing;
        }

        lock (m_lock) {
            ExpansionPackRecord rec;
            if (m_packRecordMap.TryGetValue(packId, out rec)) {
                switch (rec.state) {
                case ExpansionPackRecordState.Downloaded:
                    return ExpansionPackStateType.Downloaded;
                case ExpansionPackRecordState.Installed:
                    return ExpansionPackStateType.Installed;
                default:
                    // Reached when the record file held a state number other than 0 or 1, since
                    // LoadRecord casts any integer to the enum.
                    throw new Exception("should not get here");
                }
            }
        }
        return ExpansionPackStateType.None;
    }

    /// <summary>
    /// 获取正在下载的资源的信息，仅在 GetPackStateType 返回 None 的情况下调用
    /// </summary>
    public bool GetDownloadingInfo(string packId, out DownloadTaskInfo downloadInfo)
    {
        ExpansionPackInfo info;
        if (!FindPackInfo(packId, out info)) {
            downloadInfo = default(DownloadTaskInfo);
            return false;
        }

        // Download tasks are keyed by md5, not by pack id.
        return m_downloadManager.FindTask(info.md5, out downloadInfo);
    }

    public bool StartDownload(string packId)
    {
        // Only packs in state None may download; Missing, Downloaded and Installed packs are
        // refused.
        if (GetPackStateType(packId) != ExpansionPackStateType.None) {
            return false;
        }

        ExpansionPackInfo info;
        if (!FindPackInfo(packId, out info)) {
            return false;
        }

        if (!m_downloadManager.StartTask(info.md5)) {
            return false;
        }

        return true;
    }

    public bool StopDownload(string packId)
    {
        ExpansionPackInfo info;
        if (!FindPackInfo(packId, out info)) {
            return false;
        }

        if (!m_downloadManager.PauseTask(info.md5)) {
            return false;
        }

        return true;
    }

    // 资源包在后台线程下载完成（成功或失败时）
    private void OnDownloadTaskEnd(object sender, DownloadManager.TaskEndArgs args)
    {
        // bSuccess says whether the download itself finished. bSucceeded also needs the move and
        // the record update below to succeed.
        bool bSuccess = args.TaskInfo.status == DownloadTaskStatus.Finished;
        bool bSucceeded = false;
        string id = null;
        lock (m_lock) {
            foreach (var info in m_allInfo) {
                // Packs are matched by md5. If no pack has this md5, id stays null and no event is
                // raised.
                if (info.md5 == args.TaskInfo.md5) {
                    id = info.id;
                    if (bSuccess) {
                        try {
                            Directory.CreateDirectory(GetDownloadedDir());
                            string dest = MakePackFilePath(info.id);
                            // File.Move throws when the destination exists, so any earlier copy is
                            // deleted first; File.Delete does nothing when there is no file to
                            // delete.
                            File.Delete(dest);
                            File.Move(args.TaskInfo.localPath, dest);

                            // A pack is recorded as Downloaded only once its file sits in the pack
                            // directory.
                            m_packRecordMap[info.id] = new ExpansionPackRecord(ExpansionPackRecordState.Downloaded);
                            bSucceeded = true;
                        } catch (IOException e) {
                            Debug.LogException(e);
                        }
                    }
                    break;
                }
            }
        }

        if (bSucceeded) {
            // Saved after the lock is released. SaveRecord takes m_lock itself and writes the
            // whole map.
            SaveRecord();
        }

        if (id != null) {
            // The closure captures id and bSucceeded. A failed download still raises the event,
            // with bSucceeded false.
            MainThreadTask.RunAsync(() => RaiseDownloadEndEvent(id, bSucceeded));
        }
    }

    private void RaiseDownloadEndEvent(string id, bool bSucceeded)
    {
        if (DownloadEndEvent != null) {
            DownloadEndEvent(this, new DownloadEndEventArgs(id, bSucceeded));
        }
    }

    public void OnInstallSucceeded(string packId)
    {
        OnInstallEnd(packId, true);
    }

    public void OnInstallFailed(string packId)
    {
        OnInstallEnd(packId, false);
    }

    private void OnInstallEnd(string packId, bool bSuccess)
    {
        // A mismatch is only logged. The installing id is cleared either way, so a new install can
        // start.
        if (m_installingPackId != null && m_installingPackId != packId) {
            Debug.LogError("OnInstallSucceeded get wrong packId: " + packId);
        }
        m_installingPackId = null;

        if (bSuccess) {
            // 用于解压的资源包已经不需要了，删除掉。
            lock (m_lock) {
                // Marking the pack Installed is what lets CleanDownloadedDir delete its file. This
                // is done under m_lock because the download end handler writes the same map.
                m_packRecordMap[packId] = new ExpansionPackRecord(ExpansionPackRecordState.Installed);
            }
            if (SaveRecord()) {
                // Cleanup waits for a successful save. If the file were deleted while the record
                // on disk still said Downloaded, the next load would list a pack whose file is
                // gone.
                CleanDownloadedDir();
            }

        } else {
            m_installingPackId = null;
        }
    }

    public void StartInstallPackInGame(string packId)
    {
        if (EntryPoint.Instance.SepFile) {
            Debug.LogError("Cannot install expansion pack while SepFile option is on");
            return;
        }

        // Only one install runs at a time, and only for a pack in state Downloaded.
        if (GetInstallingPackid() != null) {
            return;
        }
        if (GetPackStateType(packId) != ExpansionPackStateType.Downloaded) {
            return;
        }

        ExpansionPackInfo info;
        if (!FindPackInfo(packId, out info)) {
            return;
        }

        // Set before the patcher's enumerator is handed to MainThreadTask, so a second call made
        // meanwhile returns early; OnInstallEnd clears it.
        m_installingPackId = packId;
        MainThreadTask.RunAsync(Patcher.instance().installExpansionPackInGame(packId).GetEnumerator());
    }

    public string GetInstallingPackid()
    {
        return m_installingPackId;
    }

    // 删除没有用的文件（无对应资源包的文件，已安装完的小包文件）
    public void CleanDownloadedDir()
    {
        // Files for unknown ids and for installed packs are deleted, while files for Downloaded
        // and None packs are kept. Example: with p1 Installed and p2 Downloaded, the files p1, p2
        // and x leave only p2.
        var files = Directory.GetFiles(GetDownloadedDir());
        foreach (var file in files) {
            string fileName = Path.GetFileName(file);
            var type = GetPackStateType(fileName);
            if (type == ExpansionPackStateType.Missing || type == ExpansionPackStateType.Installed) {
                File.Delete(file);
            }
        }
    }

    public bool ClearInstalledExpansionPack()
    {
        // Ids are collected first because removing from a Dictionary while enumerating it throws.
        // The lock keeps a download ending on its thread out of the map meanwhile.
        List<string> toClearId = new List<string>();
        lock (m_lock) {
            foreach (var p in m_packRecordMap) {
                if (p.Value.state == ExpansionPackRecordState.Installed)
                    toClearId.Add(p.Key);
            }
            // Removed packs read as None again and are queued again, so StartDownload accepts them.
            foreach (var packId in toClearId) {
                m_packRecordMap.Remove(packId);
                ExpansionPackInfo info;
                if (FindPackInfo(packId, out info)) {
                    m_downloadManager.AddTask(info.md5, info.url);
                }
            }
        }

        // The file is written after the lock is released; if the write fails, the map in memory
        // has already been cleared.
        if (!SaveRecord()) {
            return false;
        }

        return true;
    }
}
