/*
 * Maps symbol URLs and user file paths onto each other. ToManagedSymbolUrl interns each origin URL
 * into one ManagedSymbolUrl per manager, in a concurrent dictionary, so documents given to
 * AddDocument collect on the same object. Resolving a URL to a path asks the resolvers from the
 * highest priority down. Resolving a path back to a URL scans every interned URL with the path's
 * Match. VirtualPathSymbolManager wraps either side to answer existence, documents and the best
 * path, and all path comparisons go through PathEquals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Debugger.Common.PathResolution
{
  /// <summary>
  /// Resolves symbol URLs to user paths by asking its resolvers in descending priority, and keeps one managed URL
  /// per stored URL together with the symbol documents that name it.
  /// </summary>
  public class PathResolutionManager : IPathResolutionManager
  {
    private readonly ISymbolToUserPathResolver[] myResolvers;
    /// <summary>
    /// Keys compare ordinally, so two URLs that differ only in case get separate entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, ManagedSymbolUrl> myUrls = new ConcurrentDictionary<string, ManagedSymbolUrl>(StringComparer.Ordinal);

    public PathResolutionManager([NotNull] IEnumerable<ISymbolToUserPathResolver> resolvers)
    {
      // Sorted once here. OrderByDescending is stable, so resolvers with equal priority keep the
      // order they were given in.
      myResolvers = resolvers.OrderByDescending(x => x.Priority).ToArray();
    }

    /// <summary>
    /// A URL already interned by this manager is returned as is. Anything else, including a
    /// ManagedSymbolUrl of another manager, is interned by its OriginUrl. Under a race GetOrAdd may
    /// run the factory twice, but only one instance is stored and every caller gets that one.
    /// </summary>
    public IManagedSymbolUrl ToManagedSymbolUrl(ISymbolUrl url) =>
      url is ManagedSymbolUrl managed && managed.PathResolutionManager == this
        ? managed
        : myUrls.GetOrAdd(url.OriginUrl, originUrl => new ManagedSymbolUrl(originUrl, this));

    public IUserDebugPath CreateUserPathFrom(string path) => new UserDebugPath(path, this);

    public IUserDebugPath TryResolve(ISymbolUrl url)
    {
      // The first resolver that gives a non-empty path wins, and null or empty answers fall
      // through to the next. When no resolver answers, the result is null.
      foreach (var resolver in myResolvers)
      {
        var path = resolver.TryResolve(url);
        if (!path.IsNullOrEmpty())
          return CreateUserPathFrom(path);
      }
      return null;
    }

    /// <summary>
    /// Linear scan over all interned URLs in dictionary enumeration order. The first URL whose
    /// resolved path matches is returned, and null when none matches.
    /// </summary>
    public IManagedSymbolUrl TryResolve(IUserDebugPath path) => myUrls.Values.FirstOrDefault(path.Match);

    /// <summary>
    /// The cast holds because ToManagedSymbolUrl only hands out ManagedSymbolUrl instances of this
    /// manager.
    /// </summary>
    public IVirtualPathSymbolManager GetPathSymbolManager(ISymbolUrl url) => new VirtualPathSymbolManager(this, (ManagedSymbolUrl) ToManagedSymbolUrl(url), null);

    /// <summary>
    /// TryResolve may give null, so the manager can hold only the path and no URL. It then lists no
    /// documents and uses the given path as its best path.
    /// </summary>
    public IVirtualPathSymbolManager GetPathSymbolManager(IUserDebugPath path) => new VirtualPathSymbolManager(this, (ManagedSymbolUrl) TryResolve(path), path);

    /// <summary>
    /// Makes a symbol document known under its URL, so the virtual path of that URL lists it.
    /// </summary>
    public void AddDocument([NotNull] IManagedSymbolDocument document) => ((ManagedSymbolUrl) ToManagedSymbolUrl(document.Url)).AddDocument(document);

    /// <summary>
    /// Exact string equality returns at once. Otherwise both strings are parsed, and a first string
    /// that fails to parse gives false, so two empty parse results never count as equal.
    /// </summary>
    private static bool PathEquals([NotNull] string first, [NotNull] string second)
    {
      if (first == second) return true;
      var firstPath = FileSystemPath.TryParse(first);
      return !firstPath.IsEmpty && firstPath == FileSystemPath.TryParse(second);
    }

    /// <summary>
    /// One instance per origin URL per manager. Its document list is guarded by locking the list
    /// itself.
    /// </summary>
    private sealed class ManagedSymbolUrl : IManagedSymbolUrl
    {
      private readonly List<IManagedSymbolDocument> myDocuments = new List<IManagedSymbolDocument>();

      public ManagedSymbolUrl(string originUrl, PathResolutionManager manager)
      {
        OriginUrl = originUrl;
        ShortName = ShortName.Create(originUrl);
        PathResolutionManager = manager;
      }

      public string OriginUrl { get; }
      public ShortName ShortName { get; }
      public IPathResolutionManager PathResolutionManager { get; }

      /// <summary>
      /// Returns a copied array, so callers can enumerate it while other threads keep adding
      /// documents.
      /// </summary>
      public IReadOnlyList<IManagedSymbolDocument> Documents
      {
        get
        {
          lock (myDocuments)
            return myDocuments.ToArray();
        }
      }

      public void AddDocument(IManagedSymbolDocument document)
      {
        lock (myDocuments)
          myDocuments.Add(document);
      }

      /// <summary>
      /// Tried from cheapest to dearest: identity, then the raw origin URLs compared as paths, then
      /// the user paths each side resolves or converts to, which may call the resolvers.
      /// </summary>
      public bool Match(IManagedSymbolUrl other) =>
        ReferenceEquals(this, other) || PathEquals(OriginUrl, other.OriginUrl) ||
        PathEquals(this.ResolveUserPathOrConvertUrl().Path, other.ResolveUserPathOrConvertUrl().Path);

      public override string ToString() => OriginUrl;
    }

    private sealed class UserDebugPath : IUserDebugPath
    {
      public UserDebugPath(string path, IPathResolutionManager manager)
      {
        Path = path;
        PathResolutionManager = manager;
      }

      public string Path { get; }
      public IPathResolutionManager PathResolutionManager { get; }

      /// <summary>
      /// The URL is resolved through this path's own manager before the paths are compared.
      /// </summary>
      public bool Match(ISymbolUrl url) => PathEquals(Path, url.ResolveUserPathOrConvertUrl(PathResolutionManager).Path);

      public override bool Equals(object obj) => obj is IUserDebugPath other && PathEquals(Path, other.Path);
      public override int GetHashCode() => FileSystemPath.TryParse(Path).GetHashCode();
      public override string ToString() => Path;
    }

    private sealed class VirtualPathSymbolManager : IVirtualPathSymbolManager
    {
      private readonly PathResolutionManager myManager;
      [CanBeNull] private readonly ManagedSymbolUrl myUrl;
      [CanBeNull] private readonly IUserDebugPath myPath;

      public VirtualPathSymbolManager(PathResolutionManager manager, ManagedSymbolUrl url, IUserDebugPath path)
      {
        myManager = manager;
        myUrl = url;
        myPath = path;
      }

      /// <summary>
      /// True only when the best path parses and names an existing file.
      /// </summary>
      public bool Exists() => FileSystemPath.TryParse(ResolveBestUserPath().Path).ExistsFile;

      /// <summary>
      /// Built from a path that matched no URL, this gives the shared empty list.
      /// </summary>
      public IReadOnlyList<IManagedSymbolDocument> GetDocuments() => myUrl?.Documents ?? EmptyList<IManagedSymbolDocument>.Instance;

      public IManagedSymbolUrl TryGetSymbolUrl() => myUrl;

      /// <summary>
      /// A path given at construction wins over anything resolved from the URL.
      /// </summary>
      public IUserDebugPath ResolveBestUserPath() => myPath ?? myUrl.ResolveUserPathOrConvertUrl(myManager);
    }
  }
}
