/*
 * Holds display settings (resolution, fullscreen) and the folder where downloaded data is stored.
 * An unset data path resolves to a default under Unity's persistent data folder. Switching disk
 * records the current resolved path as the previous one, then builds the new path from the disk
 * root plus a fixed subfolder. Disk queries take the root of the resolved data path and report its
 * volume label with the whole gigabytes of free space.
 */
using System.IO;
using TeldeVik.Helpers;
using Newtonsoft.Json;
using UnityEngine;

namespace JaltaTra.BusinessLayer.Models
{
    public class AppSettings
    {
        const string customDataPath = "alrara/downloads";
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public bool Fullscreen { get; set; }
        public string DataPath { get; set; }
        public string PreviousDataPath { get; set; }
        public void SetResolution(int width, int height)
        {
            ResolutionWidth = width;
            ResolutionHeight = height;
        }

        public void SetNewDataPath(string datapath, string previousDatapath)
        {
            PreviousDataPath = previousDatapath;
            DataPath = datapath;
        }

        public string GetDataPathForDisk(string dataDisk)
        {
            return Path.Combine(dataDisk, customDataPath);
        }

        public void SetNewDataDisk(string dataDisk)
        {
            // Read the resolved path before DataPath is overwritten; when DataPath was never set,
            // the default path is what gets recorded as previous.
            PreviousDataPath = GetDataPath();
            DataPath = GetDataPathForDisk(dataDisk);

            Debug.Log("SetNewDataDisk, PreviousDataPath = " + PreviousDataPath + " DataPath = " + DataPath);
        }

        public string GetDataPath()
        {
            if (string.IsNullOrEmpty(DataPath))
            {
                return GetDefaultDataPath();
            }
            return DataPath;
        }

        public static string GetDefaultDataPath()
        {
            return Application.persistentDataPath + "/" + JalviZaConstants.DownloadMap;
        }

        public string GetDataDisk()
        {
            // FileInfo.FullName makes a relative path absolute first, so GetPathRoot yields the
            // drive root (for example "C:\\") rather than an empty string.
            return Path.GetPathRoot(new FileInfo(GetDataPath()).FullName);
        }

        public DriveInfo GetDataDiskDriveInfo()
        {
            string fullPath = GetDataDisk();

            DriveInfo driveInfo = new DriveInfo(fullPath);

            return driveInfo;
        }

        public string GetDataDiskLabel()
        {
            DriveInfo driveInfo = new DriveInfo(GetDataDisk());

            return GetDiskLabel(driveInfo);
        }

        public static string GetDiskLabel(DriveInfo driveInfo)
        {
            // Integer division truncates at each step: 5,500,000,000 bytes gives 5,371,093 KB,
            // then 5,245 MB, then 5 GB.
            var freeSpaceInGB = driveInfo.TotalFreeSpace / 1024 / 1024 / 1024;
            var label = driveInfo.VolumeLabel + " (" + freeSpaceInGB.ToString() + "GB free space)";

            return label;
        }
    }
}
