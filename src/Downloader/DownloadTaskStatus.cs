/*
 * States that DownloadManager moves a download task through.
 */
namespace Downloader
{
    /// <summary>
    /// 下载任务的状态
    /// </summary>
    public enum DownloadTaskStatus
    {
        Null,
        Waiting,
        Downloading,
        Finished,
        Failed,
    }
}
