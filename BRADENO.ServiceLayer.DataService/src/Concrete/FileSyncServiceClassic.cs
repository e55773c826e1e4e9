/*
 * Mirrors .xml files between a local and a remote directory tree in two phases. First a recursive
 * walk compares each source file with the file of the same name at the same relative path in the
 * target, and sorts it into new, updated (source newer) or skipped (source older). Then CopyFiles
 * copies those lists and reports running FileSyncStats through OnProgressChanged. Both directories
 * must be set through SetLocalDir and SetRemoteDir before a sync method runs, because the walk
 * starts from them. The three lists are instance state: each sync call clears them, and one or two
 * walks fill them. Missing target subfolders are created during the walk, before any file is
 * copied.
 */
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public class FileSyncServiceClassic : IFileSyncService
    {
        private readonly Logger _logger = NLog.LogManager.GetLogger("FileSyncService");

        /// <summary>
        /// Set only by a successful SetLocalDir or SetRemoteDir, and read by IsReady.
        /// </summary>
        private bool _localDirSet;
        private bool _remoteDirSet;
        private readonly List<string> _scopeIncludeFilter;

        private DirectoryInfo _localDir;
        private DirectoryInfo _remoteDir;

        /// <summary>
        /// Filled by DetermineFilesToBeSynced and drained by CopyFiles. New files have no
        /// counterpart in the target, updated ones have an older counterpart, and skipped ones have
        /// a newer counterpart.
        /// </summary>
        private List<CopyTask> _newFiles = new List<CopyTask>();
        private List<CopyTask> _updatedFiles = new List<CopyTask>();
        private List<CopyTask> _skippedFiles = new List<CopyTask>();

        public FileSyncServiceClassic()
        {
            _scopeIncludeFilter = new List<string>() { "*.dat", "*.xml", "*.XML" };
        }

        /// <summary>
        /// A null or empty path returns false and keeps the previous local directory. A missing
        /// directory is created; if creation fails, the error is logged and the exception is
        /// rethrown instead of being turned into false.
        /// </summary>
        public bool SetLocalDir(string dir)
        {
            if (string.IsNullOrEmpty(dir)) { return false; }
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Create directory failed");
                    throw;
                }
            }
            _localDir = new DirectoryInfo(dir);
            _localDirSet = true;
            return true;
        }

        /// <summary>
        /// Same rules as SetLocalDir, applied to the remote side.
        /// </summary>
        public bool SetRemoteDir(string dir)
        {
            if (string.IsNullOrEmpty(dir)) { return false; }
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Create directory failed");
                    throw;
                }
            }
            _remoteDir = new DirectoryInfo(dir);
            _remoteDirSet = true;
            return true;
        }

        /// <summary>
        /// Sync local repository to remote repository. 
        /// Existing skipped / updated/ new files are replaced on remote repository.
        /// </summary>
        public void SyncLocalToRemote()
        {
            // Clearing first keeps entries from an earlier sync from being copied again. Because
            // true is passed to CopyFiles, remote files that are newer than the local ones are
            // also overwritten, so the remote ends up with the local version of every listed file.
            _newFiles.Clear();
            _skippedFiles.Clear();
            _updatedFiles.Clear();

            // traverse local dir
            TraverseFoldersAndGetFilesToCopy(_localDir, _remoteDir);

            // copy collected files
            CopyFiles(true);
        }

        /// <summary>
        /// Sync remote repository to local repository 
        /// Existing skipped / updated/ new files are replaced on local repository.
        /// </summary>
        public void SyncRemoteToLocal()
        {
            // SyncLocalToRemote with the roles swapped: remote files overwrite local ones even
            // where the local copy is newer.
            _newFiles.Clear();
            _skippedFiles.Clear();
            _updatedFiles.Clear();

            // traverse remote dir
            TraverseFoldersAndGetFilesToCopy(_remoteDir, _localDir);

            // copy collected files
            CopyFiles(true);
        }

        /// <summary>
        /// Sync both repositories.
        /// Existing skipped / updated files are replaced on the other repository.
        /// </summary>
        public void Sync()
        {
            // Both walks feed the same lists. A file newer locally (10:05 against 10:00 on the
            // remote) lands in updated in the first walk and in skipped in the second. With
            // CopyFiles(false), only the newer copy is written once, and the skipped entries are
            // only counted.
            _newFiles.Clear();
            _skippedFiles.Clear();
            _updatedFiles.Clear();

            // traverse local dir
            TraverseFoldersAndGetFilesToCopy(_localDir, _remoteDir);

            // traverse remote dir
            TraverseFoldersAndGetFilesToCopy(_remoteDir, _localDir);

            // copy collected files
            CopyFiles(false);
        }

        /// <summary>
        /// Copies all collected new and updated files and reports progress as <see cref="FileSyncStats"></see>
        /// If copySkippedFiles file will be copied and the number of updated files increases
        /// </summary>
        /// <param name="copySkippedFiles">copy the collected skipped files and update statistics.</param>
        private void CopyFiles(bool copySkippedFiles)
        {
            // TotalFiles counts all three lists, even when skipped files are only counted. If no
            // copy throws, NewFiles + UpdatedFiles + SkippedFiles + Errors reaches TotalFiles at
            // the end.
            FileSyncStats stats = new()
            {
                TotalFiles = _newFiles.Count + _skippedFiles.Count + _updatedFiles.Count
            };

            if (copySkippedFiles)
            {
                // Each skipped file is copied over its newer target and counted as updated, not as
                // skipped.
                foreach (var skippedFile in _skippedFiles)
                {
                    if (CopyAndCheckFile(skippedFile.SourceFileInfo, skippedFile.PathTargetFile, true))
                    {
                        stats.UpdatedFiles++;
                    }
                    else
                    {
                        stats.Errors++;
                    }
                    // Progress is reported after every file with the counts so far.
                    if (OnProgressChanged != null)
                    {
                        OnProgressChanged.Invoke(stats);
                    }
                }
            }
            else
            {
                // In two-way sync skipped files are not copied; their count goes out in one
                // progress call before any copy starts.
                stats.SkippedFiles = _skippedFiles.Count;
                if (OnProgressChanged != null)
                {
                    OnProgressChanged.Invoke(stats);
                }
            }

            // New files are copied before updated ones.
            foreach (CopyTask newFile in _newFiles)
            {
                // A copy that finishes but leaves no target file counts as an error. An exception
                // from the copy is not caught here, so it ends CopyFiles and the sync call.
                if (CopyAndCheckFile(newFile.SourceFileInfo, newFile.PathTargetFile, true))
                {
                    stats.NewFiles++;
                }
                else
                {
                    stats.Errors++;
                }
                if (OnProgressChanged != null)
                {
                    OnProgressChanged.Invoke(stats);
                }
            }

            foreach (CopyTask updatedFile in _updatedFiles)
            {
                if (CopyAndCheckFile(updatedFile.SourceFileInfo, updatedFile.PathTargetFile, true))
                {
                    stats.UpdatedFiles++;
                }
                else
                {
                    stats.Errors++;
                }
                if (OnProgressChanged != null)
                {
                    OnProgressChanged.Invoke(stats);
                }
            }
        }

        /// <inheritdoc />
        public Action<FileSyncStats> OnProgressChanged { get; set; }

        public bool IsReady
        {
            get
            {
                // False until both directories were set, and also when either was removed after
                // being set.
                if (!_localDirSet || !_remoteDirSet) { return false; }
                if (!Directory.Exists(_localDir.FullName)) { return false; }
                if (!Directory.Exists(_remoteDir.FullName)) { return false; }
                return true;
            }
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public void Dispose()
        { }

        /// <summary>
        /// Depth-first. The files of sourceDir are classified first, then each subfolder is
        /// mirrored into targetDir (created if absent) and walked recursively. An exception is
        /// logged and makes this level return false. Each recursive call catches its own
        /// exceptions, so a failing subfolder does not stop its siblings.
        /// </summary>
        private bool TraverseFoldersAndGetFilesToCopy(DirectoryInfo sourceDir, DirectoryInfo targetDir)
        {
            bool ret = false;
            try
            {
                // first add all found files
                DetermineFilesToBeSynced(sourceDir, targetDir);

                var dirs = sourceDir.GetDirectories();
                if (dirs.Length > 0)
                {
                    foreach (var dir in dirs)
                    {
                        DirectoryInfo t;
                        // The target path reuses the source folder name, which keeps the relative
                        // structure the same on both sides.
                        string pathNewDir = Path.Combine(targetDir.FullName, dir.Name);
                        if (Directory.Exists(pathNewDir))
                        {
                            t = new DirectoryInfo(pathNewDir);
                        }
                        else
                        {
                            t = targetDir.CreateSubdirectory(dir.Name);
                            // Creation is checked again and only logged; the walk still descends
                            // into t.
                            if (!Directory.Exists(targetDir.FullName + Path.DirectorySeparatorChar + dir.Name))
                            {
                                _logger.Warn("Could not create dir {0}", targetDir.FullName + Path.DirectorySeparatorChar + dir.Name);
                            }
                        }
                        TraverseFoldersAndGetFilesToCopy(dir, t);
                    }
                }
                ret = true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                ret = false;
            }
            return ret;
        }

        private void DetermineFilesToBeSynced(DirectoryInfo sourceDir, DirectoryInfo targetDir)
        {
            // Only files matching *.xml directly in this folder are listed; subfolders are handled
            // by the caller's recursion.
            foreach (FileInfo sourceFile in sourceDir.GetFiles("*.xml"))
            {
                string pathTargetFile = Path.Combine(targetDir.FullName, sourceFile.Name);
                if (File.Exists(pathTargetFile))
                {
                    var targetFile = new FileInfo(pathTargetFile);

                    DateTime lw = sourceFile.LastWriteTime;
                    DateTime tlw = targetFile.LastWriteTime;

                    // Equal write times mean the pair is in sync, and the file is not listed. For
                    // example, with the target at 10:00, a source at 10:05 is listed as updated
                    // and one at 09:55 as skipped.
                    if ((lw.CompareTo(tlw) != 0))
                    {
                        if ((lw.CompareTo(tlw) > 0))
                        {
                            _updatedFiles.Add(new CopyTask { SourceFileInfo = sourceFile, PathTargetFile = pathTargetFile });
                        }
                        if ((lw.CompareTo(tlw) < 0))
                        {
                            _skippedFiles.Add(new CopyTask { SourceFileInfo = sourceFile, PathTargetFile = pathTargetFile });
                        }
                    }
                }
                else
                {
                    _newFiles.Add(new CopyTask { SourceFileInfo = sourceFile, PathTargetFile = pathTargetFile });
                }
            }
        }

        private bool CopyAndCheckFile(FileInfo sourceFile, string pathTargetFile, bool overwrite)
        {
            // An existing target is overwritten. The existence check afterwards turns a missing
            // result into false.
            sourceFile.CopyTo(pathTargetFile, true);

            if (!File.Exists(pathTargetFile))
            {
                _logger.Warn("Could not create file {0}", pathTargetFile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pairs a source file with the full path it is copied to.
        /// </summary>
        private struct CopyTask
        {
            public FileInfo SourceFileInfo;
            public string PathTargetFile;
        }
    }
}
