/*
 * Writes each finished message as one XML line to a rolling log file and flushes it on request;
 * the message being built, curMessage, comes from NativeSink.
 */
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	internal class NativeFileSink : NativeSink
	{
		private RollingFile logFile;

		internal NativeFileSink(
			string             sinkName,
			string             logFilePath,
			int                maxFileSize,
			int                rollsToPreserve,
			System.TimeSpan    rolloverTime)
		: base(sinkName)
		{
			try
			{
				logFile = new RollingFile(logFilePath, maxFileSize, rollsToPreserve, rolloverTime);
			}
			catch 
			{
				logFile = null;
				throw;
			}
		}
		
		public override void EndMessage()
		{ 
			if (curMessage == null) 
				return;
			
			if (logFile != null)
				logFile.WriteLine(curMessage.ToXmlString());

			// Cleared after writing, so a second EndMessage without a new message writes nothing.
			curMessage = null;
		}

		public override void Flush()
		{ 
			if (logFile != null)
				logFile.Flush();
		}

		/// <summary>
		/// Disposes the base class and then the owned instance of the log file
		/// </summary>
		public override void Dispose() 
		{ 
			base.Dispose();
			if (logFile != null)
				logFile.Dispose();
			
			// Nulled so later EndMessage or Flush calls skip the file instead of using a disposed
			// one.
			logFile = null;
		}
	}
}
