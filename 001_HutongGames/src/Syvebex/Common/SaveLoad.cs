/*
 * Uploads the SaveLoad metadata file and every slot file, as listed in filePaths, into a new batch
 * folder on the FTP backup location. The batch folder is named by time and device. Files that are
 * not on disk are logged and skipped.
 */
using System.IO;
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace Syvebex.Common
{
	// Backup
	public static partial class SaveLoad
	{
		/// <summary>
		/// The server folder that BackupFiles uploads into.
		/// </summary>
		public static string backupBasePath = "ftp://203.0.113.10/SaveLoad_Backups";

		public static void BackupFiles()
		{
			// Throws unless SaveLoad is initialised and not busy, because filePaths is only filled
			// between Retain and the final Release.
			ValidateUsage();

			Debug.Log("Backing up SaveLoad files...");

			string basePath = backupBasePath;

			Debug.LogFormat("Creating {0}...", basePath);
			Misc.TryMakeFTPFolder(basePath);

			// Day-month and time plus device name and model keep backups from different devices or
			// seconds in separate folders.
			string batchPath = basePath +
				"/" + DateTime.Now.ToString("dd-MM HH-mm-ss") +
				string.Format(" ({0}) ({1})", SystemInfo.deviceName, SystemInfo.deviceModel);

			Debug.LogFormat("Creating {0}...", batchPath);
			Misc.TryMakeFTPFolder(batchPath);

			foreach (string path in filePaths)
			{
				string fileName = Path.GetFileName(path);

				if (!File.Exists(path))
				{
					Debug.LogFormat("File \"{0}\" does not exist to backup!", fileName);
					continue;
				}

				string ftpPath = batchPath + "/" + fileName;

				Debug.LogFormat("Backing up \"{0}\" to \"{1}\"!", fileName, ftpPath);
				Misc.TryCopyLocalFileToFTP(path, ftpPath);
			}

			Debug.Log("SaveLoad files backup complete!");
		}
	}
}
