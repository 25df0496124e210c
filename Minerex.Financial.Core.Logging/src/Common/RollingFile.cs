using System;
using System.IO;
using System.Text;

namespace Minerex.Financial.Core.Logging.Common
{
	/// <summary>
	/// A text file that lines are appended to. When a line would take it past maxFileSize, or when
	/// the rollover time of day comes, the file is renamed to path.1 (older ones move up to path.2 and
	/// so on, keeping rollsToPreserve of them) and a new file is started.
	/// </summary>
	internal sealed class RollingFile : IDisposable
	{
		private readonly string path;
		private readonly int maxFileSize;
		private readonly int rollsToPreserve;
		private readonly TimeSpan rolloverTime;
		private StreamWriter writer;
		private long size;
		private DateTime nextRollover;

		internal RollingFile(string path, int maxFileSize, int rollsToPreserve)
			: this(path, maxFileSize, rollsToPreserve, TimeSpan.MaxValue)
		{
		}

		internal RollingFile(string path, int maxFileSize, int rollsToPreserve, TimeSpan rolloverTime)
		{
			this.path = Path.GetFullPath(path);
			this.maxFileSize = maxFileSize;
			this.rollsToPreserve = rollsToPreserve;
			this.rolloverTime = rolloverTime;
			Directory.CreateDirectory(Path.GetDirectoryName(this.path));
			Open();
		}

		/// <summary>
		/// Lines written after Dispose are dropped.
		/// </summary>
		internal void WriteLine(string line)
		{
			lock (this)
			{
				if (writer == null)
					return;

				int length = Encoding.UTF8.GetByteCount(line + Environment.NewLine);
				if ((size > 0 && size + length > maxFileSize) || DateTime.Now >= nextRollover)
					Roll();

				writer.WriteLine(line);
				size += length;
			}
		}

		internal void Flush()
		{
			lock (this)
			{
				if (writer != null)
					writer.Flush();
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				if (writer != null)
					writer.Dispose();
				writer = null;
			}
		}

		private void Open()
		{
			FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			size = stream.Length;
			writer = new StreamWriter(stream, new UTF8Encoding(false));
			writer.AutoFlush = true;

			if (rolloverTime == TimeSpan.MaxValue)
			{
				nextRollover = DateTime.MaxValue;
			}
			else
			{
				nextRollover = DateTime.Today.Add(rolloverTime);
				if (nextRollover <= DateTime.Now)
					nextRollover = nextRollover.AddDays(1);
			}
		}

		private void Roll()
		{
			writer.Dispose();

			File.Delete(path + "." + rollsToPreserve);
			for (int i = rollsToPreserve - 1; i >= 1; i--)
			{
				if (File.Exists(path + "." + i))
					File.Move(path + "." + i, path + "." + (i + 1));
			}
			File.Move(path, path + "." + 1);

			Open();
		}
	}
}
