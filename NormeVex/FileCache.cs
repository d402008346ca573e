/*
 * Stores byte arrays as key-named .bin files in a subfolder and uses each file's last write time
 * as its age. Rebuild must run first: it creates the folder and deletes files older than the
 * optional global cutoff. TryGetItem applies that cutoff along with a per-call cutoff, and deletes
 * stale or duplicate matches on lookup.
 */
using System;
using System.Data.Common;
using System.IO;

namespace NormeVex {
	public class FileCache {
		private DirectoryInfo CacheFolder;
		private DateTime? MaximumAge;

		public FileCache() {
		}

		public void Rebuild(string rootFolder, string cacheName, DateTime? maximumAge) {

			MaximumAge = maximumAge;

			DirectoryInfo rootDir = new DirectoryInfo(rootFolder);
			if(!rootDir.Exists) {
				rootDir.Create();
			}
			CacheFolder = rootDir.CreateSubdirectory(cacheName);
			if(maximumAge.HasValue) {
				foreach(FileInfo fi in CacheFolder.EnumerateFiles()) {
					if(fi.LastWriteTime < maximumAge.Value) {
						fi.Delete();
					}
				}
			}
		}

		public bool TryGetItem(string key, DateTime maximumAge, out byte[] value) {

			value = null;

			FileInfo[] fis = CacheFolder.GetFiles(key + ".bin");

			if(fis.Length == 1) {
				// With a per-call cutoff of 10:00 and a global cutoff of 09:00, a file written at
				// 09:30 fails the first test and is deleted.
				if(fis[0].LastWriteTime >= maximumAge && 
						!(MaximumAge != null && fis[0].LastWriteTime < MaximumAge)) {
					value = File.ReadAllBytes(fis[0].FullName);
					// An existing empty file reports a miss but is kept.
					return value != null && value.Length > 0;
				}
				RemoveFile(fis[0].FullName);
			}
			else if(fis.Length > 1) {
				foreach(FileInfo fi in fis) {
					RemoveFile(fi.FullName);
				}
			}

			return false;
		}

		public bool Add(string key, byte[] value) {
			string path = Path.Combine(CacheFolder.FullName, key + ".bin");
			return AddFile(path, value);
		}

		public bool Remove(string key) {
			return RemoveFile(Path.Combine(CacheFolder.FullName, key + ".bin"));
		}

		/// <summary>
		/// Errors are swallowed, so false is the only sign of failure.
		/// </summary>
		private bool AddFile(string path, byte[] data) {
			try {
					
				if(File.Exists(path)) {
					File.Delete(path);
				}

				File.WriteAllBytes(path, data);
				return true;
			}
			catch(Exception) {
				// Ignore
			}

			return false;
		}

		private bool RemoveFile(string path) {
			try {
				File.Delete(path);
				return true;
			}
			catch {
			}

			return false;
		}


	}
}
