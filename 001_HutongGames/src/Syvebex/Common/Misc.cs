using System;
using System.IO;
using System.Net;
using UnityEngine;

namespace Syvebex.Common
{
	public static class Misc
	{
		/// <summary>
		/// Copies from the source's current position to its end, a buffer's worth at a time.
		/// </summary>
		public static void CopyTo(Stream source, Stream destination, byte[] buffer)
		{
			int count;
			while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
				destination.Write(buffer, 0, count);
		}

		/// <summary>
		/// Fails (logged, returns false) when the folder already exists or the server cannot be
		/// reached.
		/// </summary>
		public static bool TryMakeFTPFolder(string url)
		{
			try
			{
				var request = (FtpWebRequest)WebRequest.Create(url);
				request.Method = WebRequestMethods.Ftp.MakeDirectory;
				using (request.GetResponse()) {}
				return true;
			}
			catch (Exception exception)
			{
				Debug.LogWarning(string.Format("Could not make FTP folder \"{0}\": {1}", url, exception.Message));
				return false;
			}
		}

		public static bool TryCopyLocalFileToFTP(string localPath, string url)
		{
			try
			{
				var request = (FtpWebRequest)WebRequest.Create(url);
				request.Method = WebRequestMethods.Ftp.UploadFile;

				using (var file = File.OpenRead(localPath))
				{
					request.ContentLength = file.Length;
					using (var upload = request.GetRequestStream())
						CopyTo(file, upload, new byte[4096]);
				}
				using (request.GetResponse()) {}
				return true;
			}
			catch (Exception exception)
			{
				Debug.LogWarning(string.Format("Could not copy \"{0}\" to FTP \"{1}\": {2}", localPath, url, exception.Message));
				return false;
			}
		}
	}
}
