using SQLite;
using Newtonsoft.Json;
using TeldeVik.Helpers;
using EllaBex.Storage;
using UnityEngine;

namespace JaltaTra.BusinessLayer.Models
{
    /// <summary>
    /// A step image. Like the sponsor logo of a ProcedureCase, it is downloaded into the data folder
    /// and counts as downloaded when the file has the size the server gave.
    /// </summary>
    public class Image : EllaBex.SQLite.IBusinessEntity
    {
        #region Attributes Getter/Setters
        /// <summary>
        /// Not auto-incremented: the ID is the server's and matches ProcedureStep.ImageId.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        [JsonProperty("file_name")]
        public string FileName { get; set; }

        [JsonProperty("file_size")]
        public uint FileSize { get; set; }

        public string FileRelativePath { get; set; }

        [Ignore]
        // combined path: data root folder + FileRelativePath
        public string FileAbsolutePath
        {
            get
            {
                if (string.IsNullOrEmpty(FileRelativePath))
                {
                    return "";
                }
                return System.IO.Path.Combine(JalviZaDownloadHelper.GetDataRootFolder(), FileRelativePath);
            }
        }

        public bool IsDownloaded { get; set; }
        #endregion

        #region Behaviour
        public string CreateLocalFileName()
        {
            // With ID 7 and "step.png", the result is "7_step.png".
            return ID.ToString() + "_" + FileName;
        }

        public bool HasDownloadedFile()
        {
            return JalviZaDownloadHelper.HasDownloadedFile(FileRelativePath, FileAbsolutePath, FileSize);
        }

        public Sprite GetSprite()
        {
            return SingletonGameObject<PGFileStorage>.Instance.LoadSprite(FileAbsolutePath);
        }
        #endregion
    }
}
