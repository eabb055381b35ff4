/*
 * Wraps the system temporary directory in a FileSystemPath.
 */
using System.IO;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	internal static class FileSystemDefinition
	{
		internal static FileSystemPath GetTempPath()
		{
			return new FileSystemPath(Path.GetTempPath());
		}
	}
}
