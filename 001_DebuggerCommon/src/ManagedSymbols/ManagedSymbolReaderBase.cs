using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.DiaSymReader;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols
{
  /// <summary>
  /// Base reader that maps a requested source path to a symbol document by short file name,
  /// retrying through symlink resolution when the direct lookup fails.
  /// </summary>
  public abstract class ManagedSymbolReaderBase : IManagedSymbolReader, IDisposable
  {
    protected ILogger Logger { get; }
    /// <summary>
    /// Short file name to every converted document path with that name; several directories can
    /// share one name.
    /// </summary>
    private readonly OneToListMap<ShortName, FileSystemPath> myShortToFullPath;
    private readonly ConcurrentDictionary<FileSystemPath, FileSystemPath> myPathToRealPaths;
    /// <summary>
    /// Converted path back to the URL exactly as stored in the symbols; a later duplicate
    /// overwrites the earlier one.
    /// </summary>
    private readonly Dictionary<FileSystemPath, string> myConvertedToOriginPath;
    /// <summary>
    /// Cleared for good by the first failed disk resolution, after which no symlink lookups are
    /// tried.
    /// </summary>
    private bool myCanResolveFinalFilePathFromDisk = true;

    protected ManagedSymbolReaderBase(ILogger logger, [NotNull] IEnumerable<string> urls, [NotNull] IPathResolutionManager converter)
    {
      Logger = logger;
      myShortToFullPath = new OneToListMap<ShortName, FileSystemPath>(ShortName.EqualityComparer.Instance);
      myConvertedToOriginPath = new Dictionary<FileSystemPath, string>(FileSystemPathFullNameComparer.Instance);
      myPathToRealPaths = new ConcurrentDictionary<FileSystemPath, FileSystemPath>();
      
      foreach (var url in urls)
      {
        var shortName = ShortName.Create(url);
        // Keys are converted paths so lookups match local file system paths rather than the
        // build-time URLs.
        var convertedUrl = FileSystemPath.TryParse(converter.ToManagedSymbolUrl(new SymbolUrl(url)).ResolveUserPathOrConvertUrl().Path);
        myShortToFullPath.Add(shortName, convertedUrl);
        myConvertedToOriginPath[convertedUrl] = url;
      }
    }

    [CanBeNull]
    protected string TryGetOriginPath([NotNull] FileSystemPath convertedPath) => myConvertedToOriginPath.TryGetValue(convertedPath);
    protected bool HasShortName(ShortName shortName) => myShortToFullPath.ContainsKey(shortName);

    /// <summary>
    ///   Get <see cref="IManagedSymbolDocument" /> by specified <paramref name="url"/>.
    ///   Document <see cref="IManagedSymbolDocument.Url" /> and <paramref name="url"/> may not match.
    /// </summary>
    /// <returns><see langword="null" /> if symbols are not loaded or we couldn't find a document by url otherwise return <see cref="IManagedSymbolDocument" /></returns>
    public IManagedSymbolDocument GetDocument(IUserDebugPath path)
    {
      var url = FileSystemPath.TryParse(path.Path);
      var shortName = ShortName.Create(url);
      // Cheap pre-check: if no symbol document has this file name, no path or symlink form of it
      // can match.
      if (!HasShortName(shortName))
        return null;

      try
      {
        // probably a lot of time w/ sources resolve for each location (e.g. .NET Framework source files)
        // but cache helps speed up for the second request
        ILoggerEx.Trace(Logger, $"{nameof(GetDocument)} for {url} started");
        
        // If symlinks registered and symbols tries to resolve sources we give them a chance
        var result = GetDocumentInternal(url, shortName);
        
        if (result != null)
          return result;
        if (!myCanResolveFinalFilePathFromDisk)
          return null;
        
        // didn't find any sources, so we need to dereference the symlink and try one more time
        var finalPath = TryGetRealFilePathWithLog(url);
        // The same path back means resolving changed nothing, so a second lookup would only repeat
        // the first.
        if (finalPath.IsNullOrEmpty() || finalPath == url)
          return null;

        return GetDocumentInternal(finalPath, shortName);
      }
      catch (Exception exception)
      {
        ILoggerEx.Error(Logger, exception, $"Failed to get document for path {url}");
        return null;
      }
      finally
      {
        ILoggerEx.Trace(Logger, $"{nameof(GetDocument)} for {url} finished");
      }
    }

    private IManagedSymbolDocument GetDocumentInternal(FileSystemPath url, ShortName shortName)
    {
      var result = GetDocumentImpl(url);
      if (result != null)
        return result;
      
      // We couldn't find sources for path: url, let's resolve all symlinks up to the top
      // E.G. we have /home/link -> /home/user -> /Users/user -> /.other/home/user/
      // We get /home/link/Project/x.cs -> /Users/user
      // We found registered url /.other/home/user (because we call FileSystemUtil.GetFinalPath)
      // We need to check /.other/home/user/Project/x.cs
      // But we will never know that in the middle there was /home/user/ and we can try to resolve it

      if (!myCanResolveFinalFilePathFromDisk)
        return null;

      // Resolves each registered document path with this short name and takes the one whose real
      // path equals the requested one, covering chains of links in between.
      foreach (FileSystemPath symlinkUrl in myShortToFullPath[shortName])
      {
        var finalPath = TryGetRealFilePathWithLog(symlinkUrl);
        // Relative or unresolvable registered paths can't be compared with a disk path and are
        // skipped.
        if (finalPath.IsNullOrEmpty() || !finalPath.IsAbsolute || finalPath != url)
          continue;

        result = GetDocumentImpl(symlinkUrl);
        if (result == null)
          ILoggerEx.Error(Logger, $"Could not get document with path {symlinkUrl}");
        else
          return result;
      }

      return null;
    }

    protected abstract IManagedSymbolDocument GetDocumentImpl(FileSystemPath url);
    public abstract IManagedSymbolMethod GetMethod(uint token);
    public abstract IReadOnlyList<IManagedSymbolDocument> GetDocuments();
    public abstract T TryGetUnmanagedReader<T>() where T : ISymUnmanagedReader;

    /// <summary>
    /// Cached per path, including failures cached as Empty, so each path hits the disk at most
    /// once.
    /// </summary>
    private FileSystemPath TryGetRealFilePath(FileSystemPath fullPath) =>
      myPathToRealPaths.GetOrAdd(fullPath, GetRealPathSafe);

    private FileSystemPath TryGetRealFilePathWithLog(FileSystemPath path)
    {
      var finalPath = TryGetRealFilePath(path);
      ILoggerEx.Trace(Logger, $"{path} translated to real path: {finalPath}");
      return finalPath;
    }

    /// <summary>
    /// Never throws: any failure yields Empty and turns off further disk resolution for this
    /// reader.
    /// </summary>
    private FileSystemPath GetRealPathSafe(FileSystemPath path)
    {
      try
      {
        // Relative paths can't be resolved on disk; they return Empty without disabling
        // resolution.
        if (path.IsNullOrEmpty() || !path.IsAbsolute)
          return FileSystemPath.Empty;

        if (ILoggerEx.IsTraceEnabled(Logger))
          ILoggerEx.Trace(Logger, $"{nameof(GetRealPathSafe)} for path: {path} started");

        return FileSystemUtil.GetFinalPathName(path);
      }
      catch (FileNotFoundException)
      {
        myCanResolveFinalFilePathFromDisk = false;
        ILoggerEx.Warn(Logger, $"Could not resolve full path for file {path}. File doesn't exist on disk. Disable symlink resolve");
      }
      catch (DirectoryNotFoundException)
      {
        myCanResolveFinalFilePathFromDisk = false;
        ILoggerEx.Warn(Logger, $"Could not resolve full path for directory {path}. Directory doesn't exist on disk. Disable symlink resolve");
      }
      catch (Win32Exception e)
      {
        myCanResolveFinalFilePathFromDisk = false;
        Logger.Warn(e, $"Could not resolve full path for directory {path}. File doesn't exist on disk. Disable symlink resolve");
      }
      catch (Exception exception)
      {
        myCanResolveFinalFilePathFromDisk = false;
        ILoggerEx.Error(Logger, exception, $"Failed to get final path for path: {path}");
      }
      finally
      {
        if (ILoggerEx.IsTraceEnabled(Logger))
          ILoggerEx.Trace(Logger, $"{nameof(GetRealPathSafe)} for path: {path} finished");
      }

      return FileSystemPath.Empty;
    }

    public virtual void Dispose()
    {
      myPathToRealPaths.Clear();
      myShortToFullPath.Clear();
      myConvertedToOriginPath.Clear();
    }
  }
}
