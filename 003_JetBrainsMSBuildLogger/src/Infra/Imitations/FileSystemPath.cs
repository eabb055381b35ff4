/*
 * Wraps an absolute path, with / for joining, a parent Directory property and file opening that
 * first creates missing parent folders.
 */
using System;
using System.IO;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	internal class FileSystemPath
	{
		[NotNull]
		internal readonly string FullPath;

		internal FileSystemPath(string value)
		{
			if (value == null) throw new ArgumentNullException("value");
			// Relative input resolves against the current directory, so FullPath is absolute.
			FullPath = Path.GetFullPath(value);
		}

		public static FileSystemPath operator /(FileSystemPath a, string b)
		{
			// As Path.Combine does, a rooted b replaces a's path entirely.
			return new FileSystemPath(Path.Combine(a.FullPath, b));
		}

		internal void CreateDirectory()
		{
			System.IO.Directory.CreateDirectory(FullPath);
		}

		internal FileSystemPath Directory
		{
			get
			{
				return new FileSystemPath(Path.GetDirectoryName(FullPath));
			}
		}

		internal Stream OpenFileForWriting()
		{
			Directory.CreateDirectory();
			// FileMode.Create truncates an existing file; the sharing flags let others read, write
			// or delete it while it is open.
			return OpenStream(FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete);
		}

		internal Stream OpenStream(FileMode mode, FileAccess acc, FileShare sh)
		{
			return new FileStream(FullPath, mode, acc, sh);
		}
	}
}
