using System;
using System.Collections.Generic;
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.CorAppDomainsInfo
{
  public class CorAssemblyInfo :
    ObjectInfoHolder<ICorDebugModule, ICorDebugModule, CorModuleInfo>,
    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>,
    IDisposable
  {
    public CorDebuggerSession Session { get; }

    IDebuggerSession IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>.Session => Session;

    public ICorDebugAssembly Assembly { get; }

    public MetadataReferenceForRoslyn MetadataReferenceForRoslyn { get; set; }

    public CorAssemblyInfo(Lifetime lifetime, [NotNull] CorDebuggerSession session, [NotNull] ICorDebugAssembly assembly) : base(lifetime)
    {
      Session = session;
      Assembly = assembly;
    }

    public CorModuleInfo GetOrCreateModuleInfo(ICorDebugModule module)
    {
      return GetOrCreateObjectInfo(module);
    }

    public CorModuleInfo TryGetModuleInfo(ICorDebugModule module)
    {
      return TryGetObjectInfo(module);
    }

    public IEnumerable<CorModuleInfo> GetAllModules()
    {
      return GetAllObjectsInfo();
    }

    public bool RemoveModuleInfo(ICorDebugModule module)
    {
      return RemoveObjectInfo(module);
    }

    public event Action<IModuleInfo<ICorDebugModule>> CorLibLoaded;

    IModuleInfo<ICorDebugModule> IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>.GetOrCreateModuleInfo(
      ICorDebugModule module)
    {
      return GetOrCreateModuleInfo(module);
    }

    IModuleInfo<ICorDebugModule> IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>.TryGetModuleInfo(ICorDebugModule module)
    {
      return TryGetModuleInfo(module);
    }

    IEnumerable<IModuleInfo<ICorDebugModule>> IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>.GetAllModules()
    {
      return GetAllModules();
    }

    bool IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>.RemoveModuleInfo(ICorDebugModule module)
    {
      return RemoveModuleInfo(module);
    }

    protected override ICorDebugModule GetKey(ICorDebugModule obj)
    {
      return obj;
    }

    protected override CorModuleInfo CreateObjectInfo(Lifetime lifetime, ICorDebugModule module)
    {
      var name = module.GetName();
      var moduleFileName = FileSystemPath.TryParse(name);

      DebuggerModuleMetadata moduleMetadata = Session.MetadataStorage.GetModuleMetadata(module);
      var reader =
        Session.SymbolReaderFactory.CreateManagedSymbolReaderForAssembly(
          lifetime,
          moduleFileName,
          Session.SymbolsKind,
          MetadataImportHolderUtil.CreateMetadataImportHolderSafe(lifetime, module, moduleMetadata, Session.Logger),
          Session.PathResolutionManager)?.Reader;

      bool isCorLib = MetadataUtil.IsRuntimeCoreLibAssembly(name);
      CorModuleInfo info = new CorModuleInfo(lifetime, Session, module, reader, isCorLib);

      if (isCorLib)
      {
        CorLibLoaded?.Invoke(info);
      }

      return info;
    }

    public override void Dispose()
    {
      base.Dispose();
      MetadataReferenceForRoslyn?.Dispose();
    }
  }
}
