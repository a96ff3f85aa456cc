/*
 * File-path helpers for asset bundle names and folder trees. Adding the bundle suffix and turning
 * a bundle name into an asset name are memoized in two static maps keyed by the input string. The
 * other methods work on disk. ScanFolder walks a tree depth-first, subfolders before files, and
 * reports each file path relative to a root through a callback. CleanFolder empties a folder but
 * keeps it, and CopyFolder mirrors a tree while skipping subfolders by name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugins.MobaEditor.Scripts.BasicExtension
{
    public static class FileExtension
    {
        #region Name
        /// <summary>
        /// Both maps only grow: each input string is computed once, and the cached result is
        /// returned afterwards.
        /// </summary>
        static Dictionary<string, string> bundleNameDic = new Dictionary<string, string>();
        static Dictionary<string, string> assetNameDic = new Dictionary<string, string>();

        /// <summary>
        /// get bundle name
        /// </summary>
        /// <param name="bundleName">file name</param>
        /// <returns>file name with bundle suffix</returns>
        static string GetBundleName(string bundleName)
        {
            string result;
            if (!bundleNameDic.TryGetValue(bundleName, out result))
            {
                result = bundleName;
                // Appends the suffix unless it already appears anywhere in the name; "ui/hero"
                // becomes "ui/hero.assetbundle", while "a.assetbundle" is kept as is.
                if (bundleName.LastIndexOf(UnityExtensionSpec.BUNDLESUFFIX, StringComparison.Ordinal) == -1)
                {
                    result += UnityExtensionSpec.BUNDLESUFFIX;
                }

                bundleNameDic.Add(bundleName, result);
            }

            return result;
        }

        static string GetAssetName(string bundleName)
        {
            string result;

            if (!assetNameDic.TryGetValue(bundleName, out result))
            {
                // Cuts from the last occurrence of the suffix, then drops the folder part up to
                // the last '/'; "ui/hero.assetbundle" gives "hero", and a name without suffix or
                // slash is returned unchanged.
                var index = bundleName.LastIndexOf(UnityExtensionSpec.BUNDLESUFFIX, StringComparison.Ordinal);
                result = index == -1 ? bundleName : bundleName.Substring(0, index);

                index = result.LastIndexOf('/');
                result = result.Substring(index + 1);

                assetNameDic.Add(bundleName, result);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// 获取文件后缀
        /// </summary>
        public static string GetSuffix(string path)
        {
            if ( string.IsNullOrEmpty(path))
            {
                return null;
            }
            // Returns the text from the last dot, dot included, so "a/b.c.png" gives ".png"; a dot
            // in a folder name also counts, so "dir.v1/file" gives ".v1/file".
            int i = path.LastIndexOf(".", StringComparison.Ordinal);
            if ( i < 0 )
            {
                return null;
            }
            return path.Substring(i);
        }



        public static string EnsureBundleNameSuffix(string bundleName)
        {
            return GetBundleName(bundleName);
        }

        public static string GetAssetNameFromBundleName(string bundleName)
        {
            return GetAssetName(bundleName);
        }

        /// <summary>
        /// Scan 
        /// </summary>
        /// <param name="filter">return true = skip</param>
        public static void ScanFolder(string folderPath, string rootFolder, Predicate<string> filter, Action<string, string, object[]> call, params object[] args)
        {
            // Converted to forward slashes so it can be found inside the slash-converted file
            // paths below.
            rootFolder = rootFolder.Replace('\\', '/');

            string[] folders = Directory.GetDirectories(folderPath);
            foreach (string folder in folders)
            {
                // The filter sees the path as Directory returns it, and true skips that folder
                // with everything inside it.
                if (filter(folder))
                {
                    continue;
                }

                ScanFolder(folder, rootFolder, filter, call, args);
            }

            string[] fileNames = Directory.GetFiles(folderPath);
            int len = rootFolder.Length;
            foreach (string fileName in fileNames)
            {
                if (filter(fileName))
                {
                    continue;
                }

                string file = fileName.Replace('\\', '/');
                // Cuts everything up to the end of the first occurrence of rootFolder; root
                // "Assets/Res" and file "C:/p/Assets/Res/ui/a.png" give "/ui/a.png".
                int index = file.IndexOf(rootFolder, StringComparison.Ordinal);
                file = file.Substring(index + len);
                // The callback gets the normalized root, the relative path and the extra args,
                // which are passed down unchanged through the recursion.
                call(rootFolder, file, args);
            }
        }

        /// <summary>
        /// 清空目录
        /// </summary>
        public static void CleanFolder(string folderPath)
        {
            //检测是否存在文件夹  
            if (Directory.Exists(folderPath))
            {
                // Deletes each subfolder recursively and each file, leaving folderPath itself in
                // place; a missing folder is ignored.
                DirectoryInfo dir = new DirectoryInfo(folderPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();       //返回目录中所有文件和子目录
                foreach (FileSystemInfo info in fileinfo)
                {
                    if (info is DirectoryInfo)                              //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(info.FullName);
                        subdir.Delete(true);                                //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(info.FullName);                         //删除指定文件
                    }
                }
            }
        }

        /// <summary>
        /// 拷贝目录所有文件夹到目标目录，除了excludeFolders包含的目录
        /// </summary>
        /// <param name="srcFolder">源目录</param>
        /// <param name="dstFolder">目标路径</param>
        /// <param name="excludeFolders">排出的目录</param>
        public static void CopyFolder(string srcFolder, string dstFolder, params string[] excludeFolders)
        {
            if (!Directory.Exists(dstFolder))
            {
                Directory.CreateDirectory(dstFolder);
            }

            string[] folders = Directory.GetDirectories(srcFolder);
            foreach (string folder in folders)
            {
                string folderPath = folder.Replace('\\', '/');
                // Exclusion compares only the folder's own name, so an excluded name is skipped at
                // any depth.
                string folderName = folderPath.Substring(folderPath.LastIndexOf('/') + 1);
                
                bool included = true;
                foreach (string excludeFolder in excludeFolders)
                {
                    if (excludeFolder == folderName)
                    {
                        included = false;
                        break;
                    }
                }

                if (included)
                {
                    // Names are appended directly to dstFolder, so the first call needs a trailing
                    // separator; "out/" + "ui" + "/" gives "out/ui/" for the recursive call.
                    CopyFolder(folderPath + '/', dstFolder + folderName + '/', excludeFolders);
                }
            }

            string[] fileNames = Directory.GetFiles(srcFolder);
            foreach (string fileName in fileNames)
            {
                string file = fileName.Replace('\\', '/');
                string fileNamePart = file.Substring(file.LastIndexOf('/') + 1);
                // Existing files at the destination are overwritten.
                File.Copy(file, dstFolder + fileNamePart, true);
            }
        }
    }
}
