/*
 * Copies every file of a source directory into a destination directory, creating the destination
 * if needed, and when the flag is set recurses into each subdirectory with the same flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;

namespace NordaRa.Common
{
	public class IOHelper
	{
		/*************************************************************************************/
		public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
		{
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
			}

			// Subdirectories are listed before the destination is created, so a destination newly
			// created inside the source is not copied into itself.
			DirectoryInfo[] dirs = dir.GetDirectories();

			Directory.CreateDirectory(destDirName);

			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string tempPath = Path.Combine(destDirName, file.Name);
				// Overwrite is false, so an existing destination file raises an IOException.
				file.CopyTo(tempPath, false);
			}

			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string tempPath = Path.Combine(destDirName, subdir.Name);
					CopyDirectory(subdir.FullName, tempPath, copySubDirs);
				}
			}
		}
		/*************************************************************************************/
	}
}
