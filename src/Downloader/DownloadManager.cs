/*
 * Keeps download tasks in a dictionary keyed by the md5 string, and m_lock guards all of them.
 * AddTask registers a task whose file goes to tempDir/md5. StartTask gives the task a fresh
 * CancellationTokenSource and a background thread that runs Run, which streams the URL into that
 * file, hashes it, marks the task Finished or Failed and raises TaskEndEvent. The source also
 * works as a run token: PauseTask cancels and clears it, so Run's checks at start and end find a
 * different value and leave status, file and event to PauseTask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;

using UnityEngine;

namespace Downloader
{
    /// <summary>
    /// Downloads over HTTP, one worker thread per started task, into the temp folder. Tasks are
    /// keyed by md5, which the downloaded file must match.
    /// </summary>
    public class DownloadManager
    {
        /// <summary>
        /// Passed to TaskEndEvent handlers; TaskInfo is the task info read under the lock as the
        /// run ended.
        /// </summary>
        public class TaskEndArgs : EventArgs
        {
            public readonly DownloadTaskInfo TaskInfo;

            public TaskEndArgs(DownloadTaskInfo taskInfo)
            {
                TaskInfo = taskInfo;
            }
        }

        /// <summary>
        /// 下载任务结束（Finished 或 Failed）时在下载线程上触发；暂停的任务不触发
        /// </summary>
        public event EventHandler<TaskEndArgs> TaskEndEvent;

        /// <summary>
        /// One entry per md5; info changes only under m_lock, and thread holds the current run's
        /// worker or is null when the task is idle.
        /// </summary>
        class Task
        {
            public DownloadTaskInfo info;
            // Set while the task runs; a paused run sees its source replaced and ends quietly.
            public CancellationTokenSource cts;
            public Thread thread;
        }

        private static HttpClient m_client = new HttpClient();

        private string m_tempDir;
        /// <summary>
        /// The default ordinal comparer is used, so md5 strings that differ only in case make
        /// separate tasks, although Run accepts a hash in either case.
        /// </summary>
        private Dictionary<string, Task> m_tasks = new Dictionary<string, Task>();
        private object m_lock = new object();

        public DownloadManager(string tempDir)
        {
            m_tempDir = tempDir;
        }

        public void AddTask(string md5, string url)
        {
            lock (m_lock) {
                // An existing task with this md5 is kept, a finished one made ready to start again.
                Task existing;
                if (m_tasks.TryGetValue(md5, out existing)) {
                    if (existing.info.status == DownloadTaskStatus.Finished) {
                        existing.info.status = DownloadTaskStatus.Null;
                    }
                    // A duplicate add never replaces the URL, and a task in any other status is
                    // left as it is.
                    return;
                }
                Task task = new Task();
                task.info.md5 = md5;
                task.info.url = url;
                // For example, tempDir "/tmp/dl" and md5 "abcd" give "/tmp/dl/abcd"; the folder
                // itself is created only when a run begins.
                task.info.localPath = Path.Combine(m_tempDir, md5);
                task.info.status = DownloadTaskStatus.Null;
                m_tasks[md5] = task;
            }
        }

        public bool FindTask(string md5, out DownloadTaskInfo info)
        {
            lock (m_lock) {
                Task task;
                if (m_tasks.TryGetValue(md5, out task)) {
                    info = task.info;
                    return true;
                }
            }
            info = default(DownloadTaskInfo);
            return false;
        }

        public bool StartTask(string md5)
        {
            lock (m_lock) {
                Task task;
                if (!m_tasks.TryGetValue(md5, out task) || !task.info.status.CanStart()) {
                    return false;
                }
                CancellationTokenSource cts = new CancellationTokenSource();
                task.cts = cts;
                // Waiting lasts until the worker first takes the lock, and the thread is started
                // inside this lock, so that happens only after StartTask leaves it.
                task.info.status = DownloadTaskStatus.Waiting;
                // The closure keeps this run's own source, which Run compares with task.cts to
                // tell whether it was paused.
                task.thread = new Thread(() => Run(task, cts));
                task.thread.IsBackground = true;
                task.thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Cancels the download and waits for its thread; the task goes back to Null and the
        /// partial file is deleted.
        /// </summary>
        public bool PauseTask(string md5)
        {
            Task task;
            Thread thread;
            lock (m_lock) {
                if (!m_tasks.TryGetValue(md5, out task) || !task.info.status.CanPause()) {
                    return false;
                }
                // Token and status are reset before the join, so whichever lock the worker takes
                // next sees the mismatch and returns without setting Finished or Failed or raising
                // TaskEndEvent.
                task.cts.Cancel();
                task.cts = null;
                task.info.status = DownloadTaskStatus.Null;
                thread = task.thread;
                task.thread = null;
            }

            // Joined outside the lock: the worker takes it before it ends.
            thread.Join();
            DeleteFile(task.info.localPath);
            return true;
        }

        // 下载线程
        private void Run(Task task, CancellationTokenSource cts)
        {
            string url;
            string path;
            lock (m_lock) {
                // If a pause cleared task.cts before this thread got the lock, the run ends here
                // with nothing changed.
                if (task.cts != cts) {
                    return;
                }
                task.info.status = DownloadTaskStatus.Downloading;
                url = task.info.url;
                path = task.info.localPath;
            }

            bool bSucceeded = false;
            try {
                Directory.CreateDirectory(m_tempDir);
                // ResponseHeadersRead returns once the headers arrive, so the body streams to disk
                // instead of being buffered in memory; the token lets PauseTask break off the
                // request.
                using (HttpResponseMessage response = m_client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token).GetAwaiter().GetResult()) {
                    response.EnsureSuccessStatusCode();
                    using (Stream input = response.Content.ReadAsStream(cts.Token))
                    using (FileStream output = File.Create(path)) {
                        input.CopyToAsync(output, cts.Token).GetAwaiter().GetResult();
                    }
                }

                string md5;
                using (FileStream file = File.OpenRead(path)) {
                    // The hash covers the whole written file, and Convert gives lowercase hex. The
                    // comparison ignores case, so an expected "ABCD" matches a computed "abcd".
                    md5 = Convert.ToHexStringLower(MD5.HashData(file));
                }
                bSucceeded = string.Equals(md5, task.info.md5, StringComparison.OrdinalIgnoreCase);
                if (!bSucceeded) {
                    Debug.LogError("Download md5 mismatch: " + url + " got " + md5 + ", expected " + task.info.md5);
                }
            } catch (OperationCanceledException) when (cts.IsCancellationRequested) {
                // Paused: PauseTask has set the status and deletes the file.
                return;
            } catch (Exception e) {
                Debug.LogException(e);
            }

            if (!bSucceeded) {
                DeleteFile(path);
            }

            DownloadTaskInfo info;
            lock (m_lock) {
                // A pause can land after the last cancellation point, for example while hashing;
                // PauseTask then owns status and file, so the run ends silently.
                if (task.cts != cts) {
                    return;
                }
                task.cts = null;
                task.thread = null;
                task.info.status = bSucceeded ? DownloadTaskStatus.Finished : DownloadTaskStatus.Failed;
                info = task.info;
            }

            // Raised on the worker thread after the lock is released, so handlers can call back
            // into this manager without deadlocking.
            if (TaskEndEvent != null) {
                TaskEndEvent(this, new TaskEndArgs(info));
            }
        }

        private static void DeleteFile(string path)
        {
            try {
                // File.Delete does nothing for a missing file. Only IOException is caught here, so
                // exceptions such as UnauthorizedAccessException reach the caller.
                File.Delete(path);
            } catch (IOException e) {
                Debug.LogException(e);
            }
        }
    }
}
