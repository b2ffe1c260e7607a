using System;
using System.Collections;
using System.IO.Compression;

using UnityEngine;

namespace PatcherSpace
{
    /// <summary>
    /// 在游戏中安装资源包: a pack is a zip unpacked into EntryPointParam.AssetsPath
    /// </summary>
    public class Patcher
    {
        private static Patcher m_instance = new Patcher();

        public static Patcher instance()
        {
            return m_instance;
        }

        /// <summary>
        /// Runs as a main-thread coroutine (MainThreadTask.RunAsync); the whole pack is unpacked
        /// in its first step, overwriting existing files, then the manager is told the outcome.
        /// </summary>
        public IEnumerable installExpansionPackInGame(string packId)
        {
            bool bSucceeded = false;
            try {
                ZipFile.ExtractToDirectory(ExpansionPackManager.Instance.MakePackFilePath(packId), EntryPointParam.AssetsPath, true);
                bSucceeded = true;
            } catch (Exception e) {
                Debug.LogError("Install expansion pack " + packId + " failed");
                Debug.LogException(e);
            }

            if (bSucceeded) {
                ExpansionPackManager.Instance.OnInstallSucceeded(packId);
            } else {
                ExpansionPackManager.Instance.OnInstallFailed(packId);
            }
            yield break;
        }
    }
}
