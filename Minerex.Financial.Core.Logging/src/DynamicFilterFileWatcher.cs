/*
 * Watches one configured file for writes and passes the file's whole text to the sink distributor
 * as a filter update. The constructor first makes sure the directory and the file exist, so the
 * watcher has a target from the start, and then limits the watcher to that single file name in
 * that directory. Each change event reads the file and hands its content to
 * DistributeFilterUpdate. An open failure logs a warning and skips that change, and a read or
 * apply failure logs an error that includes the text that was read. Dispose turns events off
 * before releasing the watcher.
 */
using System;
using System.IO;

namespace Minerex.Financial.Core.Logging
{
	
	/// <summary>
	/// Monitors a disk file for changes to the filter list for specific sinks. 
	/// </summary>
	internal class DynamicFilterFileWatcher : IDisposable
	{
		private SinkDistributor _distributor = null;
		private string _file = string.Empty;
		private FileSystemWatcher _watcher = null;
		private LogConfigSettings _configSettings = null;

		public DynamicFilterFileWatcher(LogConfigSettings configSettings, SinkDistributor distributor)
		{
			_distributor = distributor;
			_file = configSettings.DynamicFilterUpdateFile;
			_configSettings = configSettings;

			FileInfo fi = new FileInfo(_file);
			if (!Directory.Exists(fi.Directory.ToString()))
			{
				Directory.CreateDirectory(fi.Directory.ToString());
			}

			// The handle returned by File.Create is closed at once so that this object does not
			// keep the new empty file open.
			if (!fi.Exists)
				File.Create(_file).Close();
				
			string dir = fi.DirectoryName;
			string filter = fi.Name;
			_watcher = new FileSystemWatcher(dir, filter);
			// Only last-write changes raise events, so renames and attribute changes are ignored.
			_watcher.NotifyFilter = NotifyFilters.LastWrite;
			_watcher.IncludeSubdirectories = false;

			_watcher.Changed += new FileSystemEventHandler(File_Changed);

			_watcher.EnableRaisingEvents = true;
		}
        #region Private and Internal Methods

        private void File_Changed(object sender, FileSystemEventArgs e)
        {	
			StreamReader stream = null;
			FileStream fs = null;
			string content = String.Empty;
			
			try
			{
				// Sharing read and write access lets the writing program keep the file open; if
				// the open fails, the update is skipped until the next change.
				fs = new FileStream(_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				stream = new StreamReader(fs);
			}
			catch (Exception e2)
			{
				Common.Utility.WriteWarning(
					String.Format("Unable to open {0} for reading filter updates : {1}", _file, e2.ToString()), 
					_configSettings.ErrorLogFile);
				return;
			}

			try
			{
				content = stream.ReadToEnd();
				// The reader is closed before the update is applied, so the file is not held open
				// while the distributor works.
				stream.Close();
				_distributor.DistributeFilterUpdate(content);
			}
			catch (Exception e3)
			{
				Common.Utility.WriteError(String.Format("Unable to apply dynamic filter updates.{0}Failed Filters: {1}{2}Error: {3}", 
								Environment.NewLine, content, Environment.NewLine, e3.ToString()), 
								_configSettings.ErrorLogFile);
			}
        }

		#endregion
		#region Implementation of IDisposable

		public void Dispose()
		{
			if (_watcher != null)
			{
				// Events are switched off before disposing so that no new change callbacks start
				// while the watcher is being released.
				_watcher.EnableRaisingEvents = false;
				_watcher.Dispose();
			}

			_watcher = null;
		}

		#endregion

	}

}
