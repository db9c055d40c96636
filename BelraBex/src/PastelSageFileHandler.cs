/*
 * Finds and creates the folder that accounting export files are written to, and packs that
 * folder's contents into zip bytes. GetExportPath normalises the export path stored on
 * GarletorCache.ActiveVenue and may save a changed value back through UpdateExportPath. An empty
 * path falls back to an Accounting folder under the application base directory, and an Export
 * subfolder is always appended. GetExportAsZipFileBytes zips that folder into a file in its parent
 * folder and reads the bytes. Once zipping is attempted, it deletes both the zip and the exported
 * files.
 */
using SBase;
using System;
using System.IO;
using System.IO.Compression;

namespace BelraBex
{
    public class PastelSageFileHandler
    {
        #region Private Variables
        private readonly string mAppendedFolderName = "Export";
        #endregion

        #region Constructor
        public PastelSageFileHandler()
        {
        }
        #endregion Constructor

        #region Public Functions
        /// <summary>
        /// Has side effects: it may save a changed venue export path and it creates the folder.
        /// Every caller, including getExportFiles, can therefore change venue settings.
        /// </summary>
        public string GetExportPath()
        {
            string lExportPath = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + "Accounting" + Path.DirectorySeparatorChar;

            // Adds a missing trailing separator, so "C:\Exports" is saved as "C:\Exports\". This
            // lets the base-directory comparison below match either form.
            if (GarletorCache.ActiveVenue.ExportPath.Trim() != "" && !GarletorCache.ActiveVenue.ExportPath.Trim().EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                GarletorCache.ActiveVenue.UpdateExportPath(GarletorCache.ActiveVenue.ExportPath.Trim() + Path.DirectorySeparatorChar);
            }

            if (GarletorCache.ActiveVenue.ExportPath.Trim() == "" || GarletorCache.ActiveVenue.ExportPath.Trim() == (AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar))
            {
                GarletorCache.ActiveVenue.UpdateExportPath(lExportPath);
            }

            lExportPath = Path.Combine(GarletorCache.ActiveVenue.ExportPath, mAppendedFolderName);

            lExportPath += Path.DirectorySeparatorChar;

            if (!Directory.Exists(lExportPath))
                Directory.CreateDirectory(lExportPath);

            return lExportPath;
        }
        public void DeleteExportFiles()
        {
            FileInfo[] lFileInfo = getExportFiles();

            // getExportFiles returns null only when the resolved path is empty.
            if (lFileInfo == null) return;

            foreach (var file in lFileInfo)
            {
                file.Delete();
            }
        }
        public byte[] GetExportAsZipFileBytes(string pZipFileName)
        {
            if (String.IsNullOrEmpty(pZipFileName))
            {
                throw new Exception("Zip file name is required");
            }
            if (!pZipFileName.EndsWith(".zip"))
            {
                throw new Exception("Zip file name must end with .zip");
            }
            byte[] lBytes = null;
            string lSourcePath = GetExportPath();
            if (String.IsNullOrEmpty(lSourcePath))
            {
                return null;
            }
            // The zip goes one level above the Export folder, so the archive is not written inside
            // the folder being zipped.
            string lZipFilePath = Path.Combine(Path.GetFullPath(Path.Combine(lSourcePath, "..")), pZipFileName);
            try
            {
                if (!Directory.Exists(lSourcePath))
                {
                    return null;
                }

                // ZipFile.CreateFromDirectory throws an IOException if the destination file
                // already exists, so an older zip with the same name is removed first.
                if (File.Exists(lZipFilePath))
                    File.Delete(lZipFilePath);

                ZipFile.CreateFromDirectory(lSourcePath, lZipFilePath);
                if (File.Exists(lZipFilePath))
                {
                    lBytes = File.ReadAllBytes(lZipFilePath);
                }
                else
                    throw new Exception("Zip file not created");
            }
            catch (IOException ex)
            {
                // Only IO errors are caught here; they turn into a null result. Other exceptions
                // still propagate after the finally block runs.
                lBytes = null;
                Utils.WriteLog("Paths: " + lSourcePath + " => " + lZipFilePath);
                Utils.WriteLog(ex);
            }
            finally
            {
                // Runs on success, on an IO failure and on the early null return inside the try.
                // The temporary zip is removed and the export folder is emptied, so the files do
                // not survive one zip attempt.
                if (File.Exists(lZipFilePath))
                    File.Delete(lZipFilePath);

                DeleteExportFiles();
            }
            return lBytes;
        }
        #endregion Public Functions

        #region Private Functions - General
        private FileInfo[] getExportFiles()
        {
            string lPath = GetExportPath();
            if (String.IsNullOrEmpty(lPath))
                return null;
            DirectoryInfo lDirectoryInfo = new DirectoryInfo(lPath);
            return lDirectoryInfo.GetFiles();
        }


        #endregion Private Functions - General
    }
}
