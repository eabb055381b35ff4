// Stand-in for the maker's metadata library (JetBrains.Metadata.Debug.Pdb.PdbDefinition): reads the custom debug
// information blob that a Windows PDB keeps per method (a header, then records of kind, size and data), taking the
// state machine's hoisted local scopes from it.
using System.Collections.Generic;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Debug.Pdb.PdbDefinition
{
  public class WindowsPdbCustomDebugData
  {
    public WindowsPdbCustomDebugData(StateMachineHoistedLocalScopesData stateMachineHoistedLocalScopes)
    {
      StateMachineHoistedLocalScopes = stateMachineHoistedLocalScopes;
    }

    public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes { get; }
  }

  public class WindowsPdbCustomDebugDataReader
  {
    private const byte StateMachineHoistedLocalScopesKind = 6;

    /// <summary>Null where the blob is of an unknown version.</summary>
    public WindowsPdbCustomDebugData ReadForMethod(IBinaryReader reader)
    {
      var version = reader.ReadByte();
      var count = reader.ReadByte();
      reader.ReadBytes(2);
      if (version != 4) return null;

      StateMachineHoistedLocalScopesData scopes = null;
      for (var i = 0; i < count && reader.Position + 8 <= reader.Length; i++)
      {
        var start = reader.Position;
        reader.ReadByte();
        var kind = reader.ReadByte();
        reader.ReadBytes(2);
        var size = reader.ReadInt32();
        if (kind == StateMachineHoistedLocalScopesKind)
        {
          var bucketCount = reader.ReadInt32();
          var result = new List<StateMachineHoistedLocalScope>();
          for (var j = 0; j < bucketCount; j++)
          {
            var startOffset = reader.ReadInt32();
            var endOffset = reader.ReadInt32();
            // The end offset is stored inclusive; an all-zero pair marks a slot with no scope.
            result.Add(startOffset == 0 && endOffset == 0 ? null : new StateMachineHoistedLocalScope(startOffset, endOffset + 1));
          }
          scopes = new StateMachineHoistedLocalScopesData(result);
        }
        reader.Position = start + size;
      }
      return new WindowsPdbCustomDebugData(scopes);
    }
  }
}
