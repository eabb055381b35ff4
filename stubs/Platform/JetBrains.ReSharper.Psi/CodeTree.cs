// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Files, .Tree, .Util, .CSharp, .CSharp.Tree): syntax
// trees of source files, C# member declarations and attributes. Plain: the stand-in parses no source; a document has
// the syntax tree the host gives it (PsiFiles.AddDocumentFile).
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DocumentModel;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi.Tree
{
  public struct TreeOffset
  {
    public TreeOffset(int offset)
    {
      Offset = offset;
    }

    public int Offset { get; }
  }

  public struct TreeTextRange
  {
    public TreeTextRange(TreeOffset startOffset, TreeOffset endOffset)
    {
      StartOffset = startOffset;
      EndOffset = endOffset;
    }

    public TreeOffset StartOffset { get; }
    public TreeOffset EndOffset { get; }

    public bool Contains(TreeOffset offset) => StartOffset.Offset <= offset.Offset && offset.Offset <= EndOffset.Offset;
  }

  public interface ITreeNode
  {
    /// <summary>Null for the root of a tree.</summary>
    ITreeNode Parent { get; }

    IPsiServices GetPsiServices();
    TreeTextRange GetTreeTextRange();
    IEnumerable<ITreeNode> Children();
    ITreeNode FirstChild { get; }
    string GetText();
    bool IsValid();
  }

  public interface IFile : ITreeNode
  {
    /// <summary>The tree range of the document range; the tree of a document has its offsets.</summary>
    TreeTextRange Translate(DocumentRange documentRange);
  }
}

namespace JetBrains.ReSharper.Psi.Util
{
  public static class TreeNodeEx
  {
    /// <summary>The innermost node of the type whose range holds the offset, or null.</summary>
    public static T GetContainingNodeAt<T>(this ITreeNode node, TreeOffset offset) where T : class, ITreeNode
    {
      if (!node.GetTreeTextRange().Contains(offset))
        return null;
      foreach (var child in node.Children())
      {
        var found = child.GetContainingNodeAt<T>(offset);
        if (found != null)
          return found;
      }
      return node as T;
    }
  }
}

namespace JetBrains.ReSharper.Psi.Files
{
  public interface IPsiFiles
  {
    /// <summary>Throws when a document has changes not yet in its syntax tree.</summary>
    void AssertAllDocumentAreCommitted();

    /// <summary>Runs the action once every document's changes are in its syntax tree.</summary>
    void CommitAllDocumentsAsync(Action onSuccess, Action onTimeout = null);

    /// <summary>Brings every document's changes into its syntax tree.</summary>
    void CommitAllDocuments();

    IFile GetDocumentFile(IDocument document, Type language);

    /// <summary>The source file's syntax tree, or null.</summary>
    IFile GetPrimaryPsiFile(IPsiSourceFile sourceFile);
  }

  public class PsiFiles : IPsiFiles
  {
    private readonly Dictionary<IDocument, IFile> myFiles = new Dictionary<IDocument, IFile>();

    /// <summary>No document is parsed, so none has changes waiting for its syntax tree.</summary>
    public void AssertAllDocumentAreCommitted()
    {
    }

    /// <summary>No document is parsed here, so all are committed: the action runs at once.</summary>
    public void CommitAllDocumentsAsync(Action onSuccess, Action onTimeout = null) => onSuccess();

    /// <summary>Gives the document its syntax tree, as the host's parser would.</summary>
    public void AddDocumentFile(IDocument document, IFile file)
    {
      lock (myFiles) myFiles[document] = file;
    }

    /// <summary>The syntax tree given to the document, or null.</summary>
    public IFile GetDocumentFile(IDocument document, Type language)
    {
      lock (myFiles) return myFiles.TryGetValue(document, out var file) ? file : null;
    }

    /// <summary>A project file's source file has its own tree; a document's is the one given to it.</summary>
    public IFile GetPrimaryPsiFile(IPsiSourceFile sourceFile) =>
      (IFile) (sourceFile as PsiSourceFile)?.PrimaryFile ?? (sourceFile?.Document == null ? null : GetDocumentFile(sourceFile.Document, null));

    /// <summary>No document is parsed, so there is nothing to commit.</summary>
    public void CommitAllDocuments()
    {
    }
  }

  public static class PsiFilesEx
  {
    /// <summary>The syntax tree of the language for the range's document, or null.</summary>
    public static IFile GetPsiFile<TLanguage>(this IPsiServices services, DocumentRange range) =>
      range.Document == null ? null : services.Files.GetDocumentFile(range.Document, typeof(TLanguage));
  }
}

namespace JetBrains.ReSharper.Psi.CSharp
{
  using JetBrains.ReSharper.Psi.CSharp.Tree;

  public sealed class CSharpLanguage : PsiLanguageType
  {
    public static readonly CSharpLanguage Instance = new CSharpLanguage();

    private CSharpLanguage() : base("C#")
    {
    }
  }

  public interface ILanguageCSharpZone : IZone
  {
  }

  /// <summary>Makes C# syntax nodes.</summary>
  public class CSharpElementFactory
  {
    private CSharpElementFactory(ITreeNode context)
    {
      Context = context;
    }

    public ITreeNode Context { get; }

    public static CSharpElementFactory GetInstance(ITreeNode context, bool applyCodeFormatter = true) => new CSharpElementFactory(context);

    public IAttribute CreateAttribute(ITypeElement attributeType, object[] positionArguments, IDictionary<string, object> namedArguments) =>
      new Attribute(Context.GetPsiServices(), attributeType, positionArguments, namedArguments);

    private sealed class Attribute : IAttribute
    {
      private readonly IPsiServices myServices;

      public Attribute(IPsiServices services, ITypeElement attributeType, object[] positionArguments, IDictionary<string, object> namedArguments)
      {
        myServices = services;
        Instance = new AttributeInstance(attributeType.GetClrName(), positionArguments, namedArguments);
      }

      public IAttributeInstance Instance { get; }
      public ITreeNode Parent => null;
      public IPsiServices GetPsiServices() => myServices;
      public TreeTextRange GetTreeTextRange() => default(TreeTextRange);
      public IEnumerable<ITreeNode> Children() => Enumerable.Empty<ITreeNode>();
      public ITreeNode FirstChild => null;
      public string GetText() => "[" + Instance.GetClrName() + "]";
      public bool IsValid() => true;
    }
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Tree
{
  public interface IAttribute : ITreeNode
  {
    IAttributeInstance Instance { get; }
  }

  /// <summary>The declaration of a member of a class.</summary>
  public interface IClassMemberDeclaration : ITreeNode
  {
    ITypeMember DeclaredElement { get; }
    IList<IAttribute> Attributes { get; }
    IAttribute AddAttributeAfter(IAttribute attribute, IAttribute anchor);
  }
}

namespace JetBrains.ReSharper.Psi
{
  using System;
  using JetBrains.ProjectModel;
  using JetBrains.ReSharper.Psi.Files;

  public static class PsiFilesEx
  {
    /// <summary>Runs the action once the documents are committed; here they always are, so at once.</summary>
    public static void ExecuteAfterCommitAllDocuments(this IPsiFiles files, Action action) => action();
  }

  /// <summary>Asserts the documents are committed and waits for the caches; here both are always ready.</summary>
  public sealed class CommitCookie : IDisposable
  {
    private CommitCookie()
    {
    }

    public static CommitCookie AssertCommitted(ISolution solution) => new CommitCookie();

    public IDisposable WaitForCaches(string title, string cancelText) => this;

    public void Dispose()
    {
    }
  }
}
