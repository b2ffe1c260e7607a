namespace Downloader
{
    /// <summary>
    /// 下载任务的信息（按 md5 区分任务）
    /// </summary>
    public struct DownloadTaskInfo
    {
        public string md5;
        public string url;
        // The file being downloaded: <tempDir>/<md5>.
        public string localPath;
        public DownloadTaskStatus status;
    }
}
