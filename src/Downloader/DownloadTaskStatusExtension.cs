/*
 * Extension checks on DownloadTaskStatus that say which actions a download task's status allows,
 * each a plain comparison against one or two enum values.
 */
namespace Downloader
{
    /// <summary>
    /// DownloadTaskStatus 扩展的工具方法
    /// </summary>
    public static class DownloadTaskStatusExtension
    {
        /// <summary>
        /// 判断当前状态是否可以进行开始下载操作
        /// </summary>
        public static bool CanStart(this DownloadTaskStatus status)
        {
            // Only a task that has not started (Null) or one that failed may start, so Waiting,
            // Downloading and Finished all give false.
            return status == DownloadTaskStatus.Null
                || status == DownloadTaskStatus.Failed;
        }

        /// <summary>
        /// 判断当前状态是否可以进行暂停下载操作
        /// </summary>
        public static bool CanPause(this DownloadTaskStatus status)
        {
            return status == DownloadTaskStatus.Waiting
                || status == DownloadTaskStatus.Downloading;
        }

        /// <summary>
        /// 判断当前状态是否表示下载出错
        /// </summary>
        public static bool HasError(this DownloadTaskStatus status)
        {
            return status == DownloadTaskStatus.Failed;
        }
    }
}
