/*
 * Carries the settings for one snapshot merge request across the Rd protocol. These are the source
 * snapshot paths, the target path, the merge and metadata-mapping modes, the cleanup and
 * single-file flags, a temp directory, a cap on how many snapshots are merged at once, and a
 * progress identifier. The constructor rejects null reference fields. Equality and hashing compare
 * the array by content and every other field by value. The static Read and Write delegates lay the
 * nine fields out in one fixed order that both sides must share.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  public class SnapshotMergerArg : IPrintable, IEquatable<SnapshotMergerArg>
  {
    public SnapshotMergerArg([NotNull] string[] sourceSnapshots, [NotNull] string targetPath, RdSnapshotMergeType mergeType, RdSnapshotMetadataMappingMode metadataMappingMode, bool removeSourceSnapshots, bool mergeToSingleFile, [NotNull] string tempDir, int maxNumberOfSnapshotsToBeMergedSimultaneously, [NotNull] string progressId)
    {
      // Only the four reference arguments are checked. Enums, flags and the int are taken as
      // given, so an out-of-range enum value or a zero or negative merge cap passes through
      // unchanged.
      if (sourceSnapshots == null) throw new System.ArgumentNullException("sourceSnapshots");
      if (targetPath == null) throw new System.ArgumentNullException("targetPath");
      if (tempDir == null) throw new System.ArgumentNullException("tempDir");
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      
      // The array is stored as passed, not copied. Later changes the caller makes to its elements
      // therefore show up in Equals, GetHashCode and Write.
      SourceSnapshots = sourceSnapshots;
      TargetPath = targetPath;
      MergeType = mergeType;
      MetadataMappingMode = metadataMappingMode;
      RemoveSourceSnapshots = removeSourceSnapshots;
      MergeToSingleFile = mergeToSingleFile;
      TempDir = tempDir;
      MaxNumberOfSnapshotsToBeMergedSimultaneously = maxNumberOfSnapshotsToBeMergedSimultaneously;
      ProgressId = progressId;
    }
    
    
    [NotNull] public string[] SourceSnapshots { get; private set; }
    [NotNull] public string TargetPath { get; private set; }
    public RdSnapshotMergeType MergeType { get; private set; }
    public RdSnapshotMetadataMappingMode MetadataMappingMode { get; private set; }
    public bool RemoveSourceSnapshots { get; private set; }
    public bool MergeToSingleFile { get; private set; }
    [NotNull] public string TempDir { get; private set; }
    public int MaxNumberOfSnapshotsToBeMergedSimultaneously { get; private set; }
    [NotNull] public string ProgressId { get; private set; }
    
    
    //deconstruct
    public void Deconstruct([NotNull] out string[] sourceSnapshots, [NotNull] out string targetPath, out RdSnapshotMergeType mergeType, out RdSnapshotMetadataMappingMode metadataMappingMode, out bool removeSourceSnapshots, out bool mergeToSingleFile, [NotNull] out string tempDir, out int maxNumberOfSnapshotsToBeMergedSimultaneously, [NotNull] out string progressId)
    {
      sourceSnapshots = SourceSnapshots;
      targetPath = TargetPath;
      mergeType = MergeType;
      metadataMappingMode = MetadataMappingMode;
      removeSourceSnapshots = RemoveSourceSnapshots;
      mergeToSingleFile = MergeToSingleFile;
      tempDir = TempDir;
      maxNumberOfSnapshotsToBeMergedSimultaneously = MaxNumberOfSnapshotsToBeMergedSimultaneously;
      progressId = ProgressId;
    }
    
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((SnapshotMergerArg) obj);
    }
    
    public bool Equals(SnapshotMergerArg other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual compares the path arrays element by element and in order, so {a, b} and {b,
      // a} are unequal. Using == on the arrays would only test whether they are the same
      // reference.
      return
        SourceSnapshots.SequenceEqual(other.SourceSnapshots) &&
        ((TargetPath == other.TargetPath)) &&
        ((MergeType == other.MergeType)) &&
        ((MetadataMappingMode == other.MetadataMappingMode)) &&
        ((RemoveSourceSnapshots == other.RemoveSourceSnapshots)) &&
        ((MergeToSingleFile == other.MergeToSingleFile)) &&
        ((TempDir == other.TempDir)) &&
        ((MaxNumberOfSnapshotsToBeMergedSimultaneously == other.MaxNumberOfSnapshotsToBeMergedSimultaneously)) &&
        ((ProgressId == other.ProgressId));
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // The array is hashed by its content so the result agrees with the SequenceEqual check in
        // Equals.
        hash = hash * 31 + SourceSnapshots.ContentHashCode();
        hash = hash * 31 + TargetPath.GetHashCode();
        // Enums add their underlying int directly. The fold is hash*31+field, taken in the same
        // order as Equals, and it wraps on overflow inside unchecked.
        hash = hash * 31 + ((int) MergeType);
        hash = hash * 31 + ((int) MetadataMappingMode);
        hash = hash * 31 + (RemoveSourceSnapshots.GetHashCode());
        hash = hash * 31 + (MergeToSingleFile.GetHashCode());
        hash = hash * 31 + TempDir.GetHashCode();
        hash = hash * 31 + (MaxNumberOfSnapshotsToBeMergedSimultaneously.GetHashCode());
        hash = hash * 31 + ProgressId.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("SnapshotMergerArg (");
      using (printer.IndentCookie())
      {
        printer.Print("sourceSnapshots = "); SourceSnapshots.PrintEx(printer); printer.Println();
        printer.Print("targetPath = "); TargetPath.PrintEx(printer); printer.Println();
        printer.Print("mergeType = "); MergeType.PrintEx(printer); printer.Println();
        printer.Print("metadataMappingMode = "); MetadataMappingMode.PrintEx(printer); printer.Println();
        printer.Print("removeSourceSnapshots = "); RemoveSourceSnapshots.PrintEx(printer); printer.Println();
        printer.Print("mergeToSingleFile = "); MergeToSingleFile.PrintEx(printer); printer.Println();
        printer.Print("tempDir = "); TempDir.PrintEx(printer); printer.Println();
        printer.Print("maxNumberOfSnapshotsToBeMergedSimultaneously = "); MaxNumberOfSnapshotsToBeMergedSimultaneously.PrintEx(printer); printer.Println();
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
      }
      printer.Print(")"); 
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();  
    }
    
    
    public static CtxReadDelegate<SnapshotMergerArg> Read = (ctx, reader) =>
    {
      // Fields are read in exactly the order Write emits them: the array, the target path, two
      // enums as ints, two bools, the temp dir, the merge cap and the progress id. Reordering
      // either side alone corrupts every field after the change.
      string[] sourceSnapshots = ReadStringArray(ctx, reader);
      string targetPath = reader.ReadString();
      // The int is cast straight to the enum with no range check, so a value the enum does not
      // define still becomes an RdSnapshotMergeType.
      RdSnapshotMergeType mergeType = (RdSnapshotMergeType)reader.ReadInt();
      RdSnapshotMetadataMappingMode metadataMappingMode = (RdSnapshotMetadataMappingMode)reader.ReadInt();
      bool removeSourceSnapshots = reader.ReadBool();
      bool mergeToSingleFile = reader.ReadBool();
      string tempDir = reader.ReadString();
      int maxNumberOfSnapshotsToBeMergedSimultaneously = reader.ReadInt();
      string progressId = reader.ReadString();
      // Building the result through the constructor means a null string or array coming from the
      // reader raises ArgumentNullException instead of producing a half-filled instance.
      var res = new SnapshotMergerArg(sourceSnapshots, targetPath, mergeType, metadataMappingMode, removeSourceSnapshots, mergeToSingleFile, tempDir, maxNumberOfSnapshotsToBeMergedSimultaneously, progressId);
      return res;
    };
    
    /// <summary>
    /// Read's lambda looks up this field only when it runs, so declaring the field after Read does
    /// not leave Read calling a null delegate.
    /// </summary>
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array<string>(Serializers.ReadString);
    
    public static CtxWriteDelegate<SnapshotMergerArg> Write = (ctx, writer, value) =>
    {
      WriteStringArray(ctx, writer, value.SourceSnapshots);
      writer.Write(value.TargetPath);
      // Enums are written as their int values, which Read casts back. Changing an enum's numeric
      // values therefore breaks messages exchanged with a peer that uses the old numbering.
      writer.Write((int) value.MergeType);
      writer.Write((int) value.MetadataMappingMode);
      writer.Write(value.RemoveSourceSnapshots);
      writer.Write(value.MergeToSingleFile);
      writer.Write(value.TempDir);
      writer.Write(value.MaxNumberOfSnapshotsToBeMergedSimultaneously);
      writer.Write(value.ProgressId);
    };
    
    /// <summary>
    /// This pairs with ReadStringArray. Both wrap the plain string serializers in
    /// SerializersEx.Array, so both sides encode the array the same way.
    /// </summary>
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array<string>(Serializers.WriteString);
  }
}
