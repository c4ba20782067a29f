/*
 * Deletes files directly inside one folder once their age reaches a number of whole hours,
 * measured from creation, last write or last access time, and returns how many it removed. Each
 * run over an existing folder resets and then refills the instance's list of deleted paths and the
 * last file it tried, which LastFileName and FilesDeleted expose afterwards. The caller chooses
 * whether a failed delete stops the run with its exception or is logged and skipped.
 */
using System ;
using System.Collections.Specialized ;
using System.IO ;

namespace Alnovo.Common 
{
    /// <summary>
    /// Provides functions to delete files in a folder.
    /// </summary>
    public class CCleanup
    {
        public enum CleanupComparisonEnum
        { 
            COMPARE_CREATION_TIME,
            COMPARE_MODIFICATION_TIME,
            COMPARE_LAST_ACCESSED_TIME
        }

        public CCleanup() 
        {
            Init();
        }

        protected String _sLast_file_name = string.Empty;
        /// <summary>
        /// The same collection object is cleared and reused by every run, so a reference obtained
        /// from FilesDeleted changes when CleanupFolder runs again.
        /// </summary>
        protected StringCollection _collFile_name = null;

        protected void Init()
        {
            _sLast_file_name = string.Empty;

            if ( _collFile_name == null ) _collFile_name = new StringCollection();
            _collFile_name.Clear();
        }

        /// <summary>
        /// Clean up the folder by deleting files created more than the specified
        /// hours.
        /// </summary>
        /// <param name="sFolder"></param>
        /// <param name="iDelete_file_older_than_hours"></param>
        /// <returns></returns>
        public int CleanupFolder(String sFolder, int iDelete_file_older_than_hours)
        {
            return CleanupFolder(sFolder, iDelete_file_older_than_hours, false, CleanupComparisonEnum.COMPARE_CREATION_TIME);
        }

        public int CleanupFolder(String sFolder, int iDelete_file_older_than_hours, CleanupComparisonEnum iCompareMethod)
        {
            return CleanupFolder(sFolder, iDelete_file_older_than_hours, false, iCompareMethod);
        }

        public int CleanupFolder(String sFolder, int iDelete_file_older_than_hours, bool bErr_on_delete_failed, CleanupComparisonEnum iCompareMethod)
        {
            if (Directory.Exists(sFolder) == false)
            {
                // Returns before Init, so a missing folder leaves the previous run's file name and
                // deleted list in place.
                return 0;
            }

            // Only top-level files are listed; subfolders and their contents are not touched.
            String[] arrFile = Directory.GetFiles(sFolder);
            FileInfo obFile;
            TimeSpan interval;

            Init();

            for (int i = 0; i < arrFile.Length; i++)
            {
                obFile = new FileInfo(arrFile[i]);
                switch (iCompareMethod)
                {
                    case CleanupComparisonEnum.COMPARE_CREATION_TIME:
                        interval = DateTime.Now - obFile.CreationTime;
                        break;
                    case CleanupComparisonEnum.COMPARE_MODIFICATION_TIME:
                        interval = DateTime.Now - obFile.LastWriteTime;
                        break;
                    case CleanupComparisonEnum.COMPARE_LAST_ACCESSED_TIME:
                        interval = DateTime.Now - obFile.LastAccessTime;
                        break;
                    default:
                        interval = DateTime.Now - obFile.CreationTime;
                        break;
                }

                // Age counts whole hours only: a file 2 h 59 min old gives 0*24 + 2 = 2, so a
                // 3-hour threshold keeps it. A threshold of 0 selects every file whose timestamp
                // is in the past.
                if ((interval.Days * 24 + interval.Hours) >= iDelete_file_older_than_hours)
                { 
                    // This is set before the delete is attempted, so after a failure it names the
                    // file that could not be deleted.
                    _sLast_file_name = arrFile[i];
                    if (bErr_on_delete_failed)
                    {
                        // With bErr_on_delete_failed set, the first failure propagates and ends
                        // the run, while files already deleted stay recorded in _collFile_name.
                        File.Delete(arrFile[i]);
                        _collFile_name.Add(_sLast_file_name);
                    }
                    else
                    {
                        try
                        {
                            File.Delete(arrFile[i]);
                            _collFile_name.Add(_sLast_file_name);
                        }
                        catch (System.Exception e)
                        {
                            CLogEx.AppendError(e);
                        }
                    }
                }

                obFile = null;

            }

            return _collFile_name.Count;
        }

        /// <summary>
        /// Return last file name.
        /// </summary>
        public String LastFileName { get { return _sLast_file_name;}}

        /// <summary>
        /// Return file names that are deleted.
        /// </summary>
        public StringCollection FilesDeleted { get { return _collFile_name;}}
    }
}
