/*
 * Helpers used by download code: one returns the root data folder from the app manager's loaded
 * settings, and the other checks whether a downloaded file on disk has the expected size.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

using TeldeVik.Helpers;

using JaltaTra.DataAccessLayer;
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra
{
    public static class JalviZaDownloadHelper
    {
        /// <summary>
        /// Depends on appSettings already being loaded by JalviZaApplicationManager; before that,
        /// this throws NullReferenceException.
        /// </summary>
        public static string GetDataRootFolder()
        {
            return SingletonObject<JalviZaApplicationManager>.Instance.appSettings.GetDataPath();
        }

        /// <summary>
        /// The relative path is only tested for being non-empty, and the size is read from the
        /// absolute path. A missing file or any other IO error is logged and gives false. Example:
        /// 1,048,576 bytes on disk against an expected 1,048,577 logs a warning and returns false.
        /// </summary>
        public static bool HasDownloadedFile(string relativePath, string absolutePath, uint fileLength)
        {
            if (!String.IsNullOrEmpty(relativePath))
            {
                try
                {
                    long fileSize = new System.IO.FileInfo(absolutePath).Length;
                    if (fileSize == fileLength)
                    {
                        return true;
                    }
                    else
                    {
                        Debug.LogWarning("something went wrong with download, filelength is " + fileSize + " and should be " + fileLength);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("something went wrong with download, " + e.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
