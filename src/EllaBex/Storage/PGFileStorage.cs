using System.IO;
using Newtonsoft.Json;
using TeldeVik.Helpers;
using UnityEngine;

namespace EllaBex.Storage
{
    /// <summary>
    /// Files in a folder: objects as "name.json", and sprites from image files.
    /// </summary>
    public class PGFileStorage : SingletonGameObject<PGFileStorage>
    {
        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public static T LoadJson<T>(string fileName, string folder) where T : class
        {
            string path = Path.Combine(folder, fileName + ".json");
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public static void SaveJson(object value, string fileName, string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName + ".json"), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        public static void DeleteFile(string filePath, string folder)
        {
            string path = Path.Combine(folder, filePath);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Null when the file is missing or is not an image.
        /// </summary>
        public Sprite LoadSprite(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                return null;
            }
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = Path.GetFileName(path);
            return sprite;
        }
    }
}
