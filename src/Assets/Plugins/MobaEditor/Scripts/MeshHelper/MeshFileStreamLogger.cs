/*
 * Writes formatted log lines to one text file per LoggerCategory, under
 * persistentDataPath/SCLogger/Mesh/<timestamp>, through a lazily created shared instance. On the
 * first use of a category, getWrtierForCategory opens an auto-flushing StreamWriter in append mode
 * and caches it in mCategoryStreamMapping; later LogFormat calls for that category reuse it. Reset
 * closes and drops every cached writer and takes a new timestamp, so writers opened after it write
 * into the folder for that moment.
 */
namespace Assets.Plugins.MobaEditor.Scripts.MeshHelper
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class MeshFileStreamLogger
    {
        /// <summary>
        /// Being internal, other code in the same assembly can still build instances apart from
        /// Instance, each with its own timestamp and writers.
        /// </summary>
        internal MeshFileStreamLogger() { }

        public enum LoggerCategory
        {
            MeshDump,
            Combine
        }

        /// <summary>
        /// Created on first read of Instance and then kept for the life of the domain.
        /// </summary>
        private static MeshFileStreamLogger _Instance;

        public static MeshFileStreamLogger Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new MeshFileStreamLogger();
                }

                return _Instance;
            }
        }

        public string LogRootDir { get; private set; }

        /// <summary>
        /// Names the log folder. It is taken at construction and again on Reset, and has one-second
        /// resolution, so two resets in the same second share a folder.
        /// </summary>
        private DateTime mInitializeTS = DateTime.Now;

        /// <summary>
        /// One open writer per category; entries stay open until Reset closes them.
        /// </summary>
        private Dictionary<LoggerCategory, StreamWriter> mCategoryStreamMapping = new Dictionary<LoggerCategory, StreamWriter>();

        /// <summary>
        /// Creates the root and the timestamped folder if they are missing, and records the folder
        /// in LogRootDir. It runs each time a writer is opened, not once.
        /// </summary>
        private string ensureGetSyncLoggerFileRoot()
        {
            var root = Path.Combine(UnityEngine.Application.persistentDataPath, "SCLogger/Mesh");
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }

            var folder = Path.Combine(root, this.mInitializeTS.ToString("yyyyMMdd_HH_mm_ss"));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            this.LogRootDir = folder;
            return folder;
        }

        /// <summary>
        /// Returns the cached writer unless forceCreateNew is set. Otherwise it opens a file named
        /// after the category for appending, so a folder reused within one second keeps its lines,
        /// and replaces the mapping entry.
        /// </summary>
        private StreamWriter getWrtierForCategory(LoggerCategory category, bool forceCreateNew = false)
        {
            // Without forceCreateNew, a cache hit returns at once; a miss falls through to open a
            // new file.
            bool whetherCreateNewStream = forceCreateNew;
            StreamWriter ret = null;
            if (!whetherCreateNewStream)
            {
                if (this.mCategoryStreamMapping.TryGetValue(category, out ret))
                {
                    return ret;
                }

                whetherCreateNewStream = true;
            }

            if (whetherCreateNewStream)
            {
                this.mCategoryStreamMapping.Remove(category);
                var file = Path.Combine(this.ensureGetSyncLoggerFileRoot(), category.ToString());
                ret = new StreamWriter(file, true);
                // Each WriteLine reaches the file at once, so lines are on disk even if Reset is
                // never called.
                ret.AutoFlush = true;
                this.mCategoryStreamMapping[category] = ret;
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// string.Format throws FormatException when format refers to more arguments than param
        /// holds.
        /// </summary>
        public void LogFormat(LoggerCategory category, string format, params object[] param)
        {
            var writer = this.getWrtierForCategory(category);
            if (writer == null)
            {
                return;
            }

            writer.WriteLine(string.Format(format, param));
        }

        /// <summary>
        /// Closes every writer. The next LogFormat opens files under a new timestamped folder, or
        /// appends to the same one within the same second.
        /// </summary>
        public void Reset()
        {
            // close writer
            foreach (var pair in this.mCategoryStreamMapping)
            {
                // Closing flushes and releases each file, so the files can be opened again after
                // Reset.
                pair.Value.Close();
            }

            this.mCategoryStreamMapping.Clear();
            this.mInitializeTS = DateTime.Now;
        }
    }
}
