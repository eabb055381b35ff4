/*
 * Defines immutable argument records and enums that the dotCover workspace exchanges over the Rd
 * protocol: merging coverage snapshots, and updating a project or solution-folder node by id. Each
 * record checks its reference arguments for null in the constructor, compares and hashes by the
 * values of all its fields, and prints itself through a PrettyPrinter. Each also has static Read
 * and Write delegates that serialize its fields in one fixed order. Since the stream carries no
 * field names, the Read and Write of a type must stay in step, and enums travel as their int
 * ordinals. The Client and Host namespaces each declare the same four enums with identical
 * members.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client {
  
  /// <summary>
  /// <p>Arguments for snapshot merging.</p>
  /// </summary>
  public class SnapshotMergerArg : IPrintable, IEquatable<SnapshotMergerArg> {
    /// <summary>
    /// Holds the same array instance passed to the constructor; equality and hashing look at its
    /// contents, not its reference.
    /// </summary>
    [NotNull] public string[] SourceSnapshots {get; private set;}
    [NotNull] public string TargetPath {get; private set;}
    public RdSnapshotMergeType MergeType {get; private set;}
    public RdSnapshotMetadataMappingMode MetadataMappingMode {get; private set;}
    public bool RemoveSourceSnapshots {get; private set;}
    public bool MergeToSingleFile {get; private set;}
    [NotNull] public string TempDir {get; private set;}
    /// <summary>
    /// Any int is stored as given and serialized unchanged, including zero or negative values.
    /// </summary>
    public int MaxNumberOfSnapshotsToBeMergedSimultaneously {get; private set;}
    
    /// <summary>
    /// <p>The id under which the snapshot merging progress is shown.</p>
    /// </summary>
    [NotNull] public string ProgressId {get; private set;}
    /// <summary>
    /// Only the four reference parameters are checked, and a null one throws ArgumentNullException
    /// before any property is assigned. Value-type parameters need no check.
    /// </summary>
    public SnapshotMergerArg([NotNull] string[] sourceSnapshots, [NotNull] string targetPath, RdSnapshotMergeType mergeType, RdSnapshotMetadataMappingMode metadataMappingMode, bool removeSourceSnapshots, bool mergeToSingleFile, [NotNull] string tempDir, int maxNumberOfSnapshotsToBeMergedSimultaneously, [NotNull] string progressId) {
      if (sourceSnapshots == null) throw new System.ArgumentNullException("sourceSnapshots");
      if (targetPath == null) throw new System.ArgumentNullException("targetPath");
      if (tempDir == null) throw new System.ArgumentNullException("tempDir");
      if (progressId == null) throw new System.ArgumentNullException("progressId");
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
    /// <summary>
    /// Lets callers unpack all nine fields by position, e.g. var (sources, target, type, mode,
    /// remove, single, temp, max, progress) = arg; the out order matches the constructor.
    /// </summary>
    public void Deconstruct([NotNull] out string[] sourceSnapshots, [NotNull] out string targetPath, out RdSnapshotMergeType mergeType, out RdSnapshotMetadataMappingMode metadataMappingMode, out bool removeSourceSnapshots, out bool mergeToSingleFile, [NotNull] out string tempDir, out int maxNumberOfSnapshotsToBeMergedSimultaneously, [NotNull] out string progressId) {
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
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Requiring the exact same type means a subclass instance never equals a base instance, even
      // when every field matches.
      if (obj.GetType() != GetType()) return false;
      return Equals((SnapshotMergerArg) obj);
    }
    
    public bool Equals(SnapshotMergerArg other) {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual makes two arguments with distinct arrays holding the same paths in the same
      // order equal. The same paths in another order are not equal.
      return SourceSnapshots.SequenceEqual(other.SourceSnapshots) && TargetPath == other.TargetPath && MergeType == other.MergeType && MetadataMappingMode == other.MetadataMappingMode && RemoveSourceSnapshots == other.RemoveSourceSnapshots && MergeToSingleFile == other.MergeToSingleFile && TempDir == other.TempDir && MaxNumberOfSnapshotsToBeMergedSimultaneously == other.MaxNumberOfSnapshotsToBeMergedSimultaneously && ProgressId == other.ProgressId;
    }
    
    public override int GetHashCode() {
      // Unchecked lets the repeated multiply-and-add wrap on overflow instead of throwing.
      unchecked {
        var hash = 0;
        // Each step multiplies the running value by 31 and adds the next field's hash, so field
        // order affects the result. ContentHashCode hashes the array's contents, which keeps this
        // consistent with SequenceEqual in Equals.
        hash = hash * 31 + SourceSnapshots.ContentHashCode();
        hash = hash * 31 + TargetPath.GetHashCode();
        // Enums contribute their ordinal: replace adds 1 and or adds 0.
        hash = hash * 31 + (int) MergeType;
        hash = hash * 31 + (int) MetadataMappingMode;
        hash = hash * 31 + RemoveSourceSnapshots.GetHashCode();
        hash = hash * 31 + MergeToSingleFile.GetHashCode();
        hash = hash * 31 + TempDir.GetHashCode();
        hash = hash * 31 + MaxNumberOfSnapshotsToBeMergedSimultaneously.GetHashCode();
        hash = hash * 31 + ProgressId.GetHashCode();
        return hash;
      }
    }
    
    /// <summary>
    /// Writes an indented, multi-line dump with one name = value line per field. The closing
    /// parenthesis has no trailing newline, so an enclosing printer can continue on the same line.
    /// </summary>
    public void Print(PrettyPrinter printer) {
      printer.Println("SnapshotMergerArg (");
      using (printer.IndentCookie()) {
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
    
    /// <summary>
    /// Reuses Print with a single-line printer, so the text lists the same fields without line
    /// breaks.
    /// </summary>
    public override string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    /// <summary>
    /// Reads fields in exactly the order Write emits them, so any reordered or added field must
    /// change both delegates together. A cast from int accepts any value, including one with no
    /// named member. The result passes through the constructor, so its null checks also apply to
    /// deserialized data.
    /// </summary>
    public static CtxReadDelegate<SnapshotMergerArg> Read = (ctx, reader) => {
      // ReadStringArray is looked up when this lambda runs, not when the static field is
      // initialized, so its later declaration does not leave it null here.
      var sourceSnapshots = ReadStringArray(ctx, reader);
      var targetPath = reader.ReadString();
      var mergeType = (RdSnapshotMergeType) reader.ReadInt();
      var metadataMappingMode = (RdSnapshotMetadataMappingMode) reader.ReadInt();
      var removeSourceSnapshots = reader.ReadBool();
      var mergeToSingleFile = reader.ReadBool();
      var tempDir = reader.ReadString();
      var maxNumberOfSnapshotsToBeMergedSimultaneously = reader.ReadInt();
      var progressId = reader.ReadString();
      SnapshotMergerArg _result = new SnapshotMergerArg(sourceSnapshots, targetPath, mergeType, metadataMappingMode, removeSourceSnapshots, mergeToSingleFile, tempDir, maxNumberOfSnapshotsToBeMergedSimultaneously, progressId);
      return _result;
    };
    
    /// <summary>
    /// Mirrors Read with the same field order and enums written as ints, so a value written here
    /// reads back equal under Equals.
    /// </summary>
    public static CtxWriteDelegate<SnapshotMergerArg> Write = (ctx, writer, value) => {
      WriteStringArray(ctx, writer, value.SourceSnapshots);
      writer.Write(value.TargetPath);
      writer.Write((int)value.MergeType);
      writer.Write((int)value.MetadataMappingMode);
      writer.Write(value.RemoveSourceSnapshots);
      writer.Write(value.MergeToSingleFile);
      writer.Write(value.TempDir);
      writer.Write(value.MaxNumberOfSnapshotsToBeMergedSimultaneously);
      writer.Write(value.ProgressId);
    };
    /// <summary>
    /// Array serializers built from the per-element string serializers; SerializersEx.Array decides
    /// how the length and the elements are laid out.
    /// </summary>
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array(Serializers.ReadString);
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array(Serializers.WriteString);
  }
  
  /// <summary>
  /// <p>Arguments for updating a project node.</p>
  /// </summary>
  /// <seealso cref="JetBrains.dotCover.Workspace.RdModel.Client.RdProjectNode" />
  public class UpdateProjectNodeArg : IPrintable, IEquatable<UpdateProjectNodeArg> {
    /// <summary>
    /// Both arguments are required, and a null id or node throws ArgumentNullException.
    /// </summary>
    public UpdateProjectNodeArg([NotNull] string id, [NotNull] RdProjectNode projectNode) {
      if (id == null) throw new System.ArgumentNullException("id");
      if (projectNode == null) throw new System.ArgumentNullException("projectNode");
      Id = id;
      ProjectNode = projectNode;
    }
    
    /// <summary>
    /// <p>The id of a node that should be changed.</p>
    /// </summary>
    [NotNull] public string Id {get; private set;}
    
    /// <summary>
    /// <p>A new project node object.</p>
    /// </summary>
    [NotNull] public RdProjectNode ProjectNode {get; private set;}
    public void Deconstruct([NotNull] out string id, [NotNull] out RdProjectNode projectNode) {
      id = Id;
      projectNode = ProjectNode;
    }
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((UpdateProjectNodeArg) obj);
    }
    
    public bool Equals(UpdateProjectNodeArg other) {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Static object.Equals handles identity and nulls, then defers to the node's own Equals, so
      // node equality is whatever RdProjectNode defines.
      return Id == other.Id && Equals(ProjectNode, other.ProjectNode);
    }
    
    public override int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + Id.GetHashCode();
        // With an Id hash of 2 and a node hash of 5, the result is (0*31+2)*31+5 = 67.
        hash = hash * 31 + ProjectNode.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer) {
      printer.Println("UpdateProjectNodeArg (");
      using (printer.IndentCookie()) {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("projectNode = "); ProjectNode.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    /// <summary>
    /// The id string comes first, and RdProjectNode.Read then reads the node's own serialized form
    /// from the same reader. Write must keep this order.
    /// </summary>
    public static CtxReadDelegate<UpdateProjectNodeArg> Read = (ctx, reader) => {
      var id = reader.ReadString();
      var projectNode = RdProjectNode.Read(ctx, reader);
      UpdateProjectNodeArg _result = new UpdateProjectNodeArg(id, projectNode);
      return _result;
    };
    
    /// <summary>
    /// Writes the id, then hands the node to RdProjectNode.Write on the same writer; value itself
    /// is not checked for null here.
    /// </summary>
    public static CtxWriteDelegate<UpdateProjectNodeArg> Write = (ctx, writer, value) => {
      writer.Write(value.Id);
      RdProjectNode.Write(ctx, writer, value.ProjectNode);
    };
  }
  
  /// <summary>
  /// <p>Arguments for updating a solution folder node.</p>
  /// </summary>
  /// <seealso cref="JetBrains.dotCover.Workspace.RdModel.Client.RdSolutionFolderNode" />
  public class UpdateSolutionFolderNodeArg : IPrintable, IEquatable<UpdateSolutionFolderNodeArg> {
    /// <summary>
    /// A null id or folder node throws ArgumentNullException, so both properties are always
    /// non-null.
    /// </summary>
    public UpdateSolutionFolderNodeArg([NotNull] string id, [NotNull] RdSolutionFolderNode solutionFolderNode) {
      if (id == null) throw new System.ArgumentNullException("id");
      if (solutionFolderNode == null) throw new System.ArgumentNullException("solutionFolderNode");
      Id = id;
      SolutionFolderNode = solutionFolderNode;
    }
    
    /// <summary>
    /// <p>The id of the folder that should be changed.</p>
    /// </summary>
    [NotNull] public string Id {get; private set;}
    
    /// <summary>
    /// <p>A new solution folder node.</p>
    /// </summary>
    [NotNull] public RdSolutionFolderNode SolutionFolderNode {get; private set;}
    public void Deconstruct([NotNull] out string id, [NotNull] out RdSolutionFolderNode solutionFolderNode) {
      id = Id;
      solutionFolderNode = SolutionFolderNode;
    }
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((UpdateSolutionFolderNodeArg) obj);
    }
    
    public bool Equals(UpdateSolutionFolderNodeArg other) {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Folder equality defers to RdSolutionFolderNode's Equals through static object.Equals,
      // after identity and null checks.
      return Id == other.Id && Equals(SolutionFolderNode, other.SolutionFolderNode);
    }
    
    public override int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + SolutionFolderNode.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer) {
      printer.Println("UpdateSolutionFolderNodeArg (");
      using (printer.IndentCookie()) {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("solutionFolderNode = "); SolutionFolderNode.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    /// <summary>
    /// The id string is followed by the folder node's serialized form, read from the same reader in
    /// the order Write produces.
    /// </summary>
    public static CtxReadDelegate<UpdateSolutionFolderNodeArg> Read = (ctx, reader) => {
      var id = reader.ReadString();
      var solutionFolderNode = RdSolutionFolderNode.Read(ctx, reader);
      UpdateSolutionFolderNodeArg _result = new UpdateSolutionFolderNodeArg(id, solutionFolderNode);
      return _result;
    };
    
    public static CtxWriteDelegate<UpdateSolutionFolderNodeArg> Write = (ctx, writer, value) => {
      writer.Write(value.Id);
      RdSolutionFolderNode.Write(ctx, writer, value.SolutionFolderNode);
    };
  }
  
  /// <summary>
  /// <p>Describes how snapshots should be merged.</p>
  /// </summary>
  public enum RdSnapshotMergeType {
    /// <summary>
    /// Members take ordinals by declaration order (or = 0, replace = 1), and SnapshotMergerArg
    /// writes that ordinal. Reordering or inserting members therefore changes what is sent.
    /// </summary>
    or, replace, 
  }
  
  /// <summary>
  /// <p>Describes how a merged snapshot's metadata should be mapped.</p>
  /// </summary>
  public enum RdSnapshotMetadataMappingMode {
    /// <summary>
    /// mvid is sent as 0 and nameAndVersion as 1, following the same ordering rule.
    /// </summary>
    mvid, nameAndVersion, 
  }
  
  /// <summary>
  /// <p>Describes how a snapshot should be persisted.</p>
  /// </summary>
  public enum RdSnapshotPersistenceMode {
    /// <summary>
    /// temporary = 0 and persistent = 1 by declaration order.
    /// </summary>
    temporary, persistent, 
  }
  
  /// <summary>
  /// <p>Statement type.</p>
  /// </summary>
  public enum RdStatementsCoverageInfoType {
    /// <summary>
    /// covered = 0 and uncovered = 1 by declaration order.
    /// </summary>
    covered, uncovered, 
  }
}
namespace JetBrains.dotCover.Workspace.RdModel.Host {
  /// <summary>
  /// <p>Describes how snapshots should be merged.</p>
  /// </summary>
  public enum RdSnapshotMergeType {
    /// <summary>
    /// Same members in the same order as the Client enum, so a given ordinal names the same member
    /// in both namespaces.
    /// </summary>
    or, replace, 
  }
  
  /// <summary>
  /// <p>Describes how a merged snapshot's metadata should be mapped.</p>
  /// </summary>
  public enum RdSnapshotMetadataMappingMode {
    /// <summary>
    /// Matches the Client mapping mode: mvid = 0, nameAndVersion = 1.
    /// </summary>
    mvid, nameAndVersion, 
  }
  
  /// <summary>
  /// <p>Describes how a snapshot should be persisted.</p>
  /// </summary>
  public enum RdSnapshotPersistenceMode {
    /// <summary>
    /// Matches the Client persistence mode: temporary = 0, persistent = 1.
    /// </summary>
    temporary, persistent, 
  }
  
  /// <summary>
  /// <p>Statement type.</p>
  /// </summary>
  public enum RdStatementsCoverageInfoType {
    /// <summary>
    /// Matches the Client statement type: covered = 0, uncovered = 1.
    /// </summary>
    covered, uncovered, 
  }
}
