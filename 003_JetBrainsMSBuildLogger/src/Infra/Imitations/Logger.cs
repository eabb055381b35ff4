/*
 * Small logger used inside the MSBuild logger assembly. Every instance appends timestamped UTF-8
 * lines to one shared stream under a static lock. The file is opened at the first message, under
 * the temp folder's JetLogs directory, named after the assembly file and the process id. It stays
 * open for the life of the process. Categories are type full names with the assembly name trimmed
 * from the front.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	internal enum LoggingLevel
	{
		ERROR,
		VERBOSE
	}

	internal interface ILogger
	{
		void LogMessage(LoggingLevel level, [NotNull] string message);

		void Error([NotNull] Exception ex, [CanBeNull] string text = null);
	}

	/// <summary>
	/// Writes to one log file per process in the temp folder, which is made at the first message.
	/// </summary>
	internal class Logger : ILogger
	{
		[NotNull] private static readonly LockObject ourFileLock = new LockObject();
		[CanBeNull] private static Stream ourFile;
		[NotNull] private readonly string myCategory;

		private Logger([NotNull] string category)
		{
			myCategory = category;
		}

		[NotNull]
		internal static ILogger GetLogger<T>()
		{
			return new Logger(typeof(T).FullName.TrimFromStart(typeof(Logger).Assembly.GetName().Name + "."));
		}

		/// <summary>
		/// Any exception the action throws is logged with the text and then swallowed.
		/// </summary>
		internal static void Catch([NotNull] string text, [NotNull] Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				GetLogger<Logger>().Error(ex, text);
			}
		}

		public void LogMessage(LoggingLevel level, string message)
		{
			// The line is formatted before the lock is taken, so only the write is serialized. The
			// O format gives a round-trip timestamp.
			var bytes = Encoding.UTF8.GetBytes(string.Format("{0:O} {1} {2} {3}{4}", DateTime.Now, level, myCategory, message, Environment.NewLine));
			lock (ourFileLock)
			{
				if (ourFile == null)
				{
					var name = Path.GetFileNameWithoutExtension(typeof(Logger).Assembly.GetPath()) + "." + Process.GetCurrentProcess().Id + ".log";
					ourFile = (FileSystemDefinition.GetTempPath() / "JetLogs" / name).OpenFileForWriting();
				}
				ourFile.Write(bytes);
				// Each message is flushed at once, so lines already written survive a crash of the
				// process.
				ourFile.Flush();
			}
		}

		public void Error(Exception ex, string text = null)
		{
			LogMessage(LoggingLevel.ERROR, text == null ? ex.ToString() : text + Environment.NewLine + ex);
		}
	}
}
