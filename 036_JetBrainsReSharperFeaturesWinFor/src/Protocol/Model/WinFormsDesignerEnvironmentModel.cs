/*
 * Bundles what a project gives its designers into one immutable protocol value: an array of
 * assembly FilePaths, an array of ProjectResourceFileInfo and the FilePath of the project folder.
 * Equality compares both arrays element by element in order and the folder by FilePath value, so
 * the same assemblies listed in another order make a different model. The hash mixes the two array
 * lengths with the folder's hash. Write sends the assembly array, then the resource array, then
 * the folder, each through its element type's delegates, and Read rebuilds them in that order.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// What the designers of one project share: the assemblies it references, its project resource files and its folder.
  /// </summary>
  public class WinFormsDesignerEnvironmentModel : IPrintable, IEquatable<WinFormsDesignerEnvironmentModel>
  {
    public WinFormsDesignerEnvironmentModel([NotNull] FilePath[] assembliesPaths, [NotNull] ProjectResourceFileInfo[] projectResources, [NotNull] FilePath projectFolderPath)
    {
      if (assembliesPaths == null) throw new ArgumentNullException("assembliesPaths");
      if (projectResources == null) throw new ArgumentNullException("projectResources");
      // All three arguments are required, but the arrays may be empty, so a project with no
      // references passes an empty array.
      if (projectFolderPath == null) throw new ArgumentNullException("projectFolderPath");
      AssembliesPaths = assembliesPaths;
      ProjectResources = projectResources;
      ProjectFolderPath = projectFolderPath;
    }

    [NotNull] public FilePath[] AssembliesPaths { get; private set; }
    [NotNull] public ProjectResourceFileInfo[] ProjectResources { get; private set; }
    [NotNull] public FilePath ProjectFolderPath { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((WinFormsDesignerEnvironmentModel) obj);
    }

    public bool Equals(WinFormsDesignerEnvironmentModel other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The null branches of the array tests never fire for objects built by the constructor,
      // because it rejects null arrays and the setters are private. What decides equality is the
      // reference check and then SequenceEqual over the elements' own Equals.
      return (AssembliesPaths == other.AssembliesPaths || AssembliesPaths != null && other.AssembliesPaths != null && AssembliesPaths.SequenceEqual(other.AssembliesPaths)) && (ProjectResources == other.ProjectResources || ProjectResources != null && other.ProjectResources != null && ProjectResources.SequenceEqual(other.ProjectResources)) && Equals(ProjectFolderPath, other.ProjectFolderPath);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        result = result * 31 + (AssembliesPaths == null ? 0 : AssembliesPaths.Length);
        result = result * 31 + (ProjectResources == null ? 0 : ProjectResources.Length);
        // Example: with 3 assemblies, 1 resource file and a folder hash f, the result is (3 * 31 +
        // 1) * 31 + f = 2914 + f.
        result = result * 31 + ProjectFolderPath.GetHashCode();
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("WinFormsDesignerEnvironmentModel (");
      using (printer.IndentCookie())
      {
        printer.Print("assembliesPaths = "); AssembliesPaths.PrintEx(printer); printer.Println();
        printer.Print("projectResources = "); ProjectResources.PrintEx(printer); printer.Println();
        printer.Print("projectFolderPath = "); ProjectFolderPath.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<WinFormsDesignerEnvironmentModel> Read = (ctx, reader) =>
    {
      var assembliesPaths = ReadFilePathArray(ctx, reader);
      var projectResources = ReadProjectResourceFileInfoArray(ctx, reader);
      var projectFolderPath = FilePath.Read(ctx, reader);
      return new WinFormsDesignerEnvironmentModel(assembliesPaths, projectResources, projectFolderPath);
    };

    public static CtxWriteDelegate<WinFormsDesignerEnvironmentModel> Write = (ctx, writer, value) =>
    {
      WriteFilePathArray(ctx, writer, value.AssembliesPaths);
      WriteProjectResourceFileInfoArray(ctx, writer, value.ProjectResources);
      FilePath.Write(ctx, writer, value.ProjectFolderPath);
    };

    /// <summary>
    /// These delegates are built once from the Read and Write of FilePath and
    /// ProjectResourceFileInfo. Read and Write above reach these fields only when invoked, after
    /// all static initializers have run, so declaring them after those lambdas still leaves them
    /// set when first used.
    /// </summary>
    public static CtxReadDelegate<FilePath[]> ReadFilePathArray = SerializersEx.Array(FilePath.Read);
    public static CtxWriteDelegate<FilePath[]> WriteFilePathArray = SerializersEx.Array(FilePath.Write);

    public static CtxReadDelegate<ProjectResourceFileInfo[]> ReadProjectResourceFileInfoArray = SerializersEx.Array(ProjectResourceFileInfo.Read);
    public static CtxWriteDelegate<ProjectResourceFileInfo[]> WriteProjectResourceFileInfoArray = SerializersEx.Array(ProjectResourceFileInfo.Write);
  }
}
