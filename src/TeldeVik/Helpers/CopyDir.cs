using System.IO;

namespace TeldeVik.Helpers
{
	public static class CopyDir
	{
		/// <summary>
		/// Copies every file and folder under source into target, overwriting files that exist.
		/// </summary>
		public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
		{
			Directory.CreateDirectory(target.FullName);

			foreach (FileInfo file in source.GetFiles())
			{
				file.CopyTo(Path.Combine(target.FullName, file.Name), true);
			}

			foreach (DirectoryInfo sourceSubDir in source.GetDirectories())
			{
				CopyAll(sourceSubDir, target.CreateSubdirectory(sourceSubDir.Name));
			}
		}
	}
}
