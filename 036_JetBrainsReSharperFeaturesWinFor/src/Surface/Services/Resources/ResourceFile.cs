using System;
using System.Collections;
using System.IO;
using System.Resources;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// The .resx text of the form for one culture. The designer reads its local resources from it and writes them
  /// back into it; a text that can't be read puts the designer in the fatal error state.
  /// </summary>
  public class ResourceFile
  {
    [NotNull] private readonly IViewableProperty<ExternalDesignerState> myDesignerState;

    public ResourceFile([CanBeNull] string fileText, [NotNull] IViewableProperty<ExternalDesignerState> designerState)
    {
      FileText = fileText ?? string.Empty;
      myDesignerState = designerState;
    }

    [NotNull] public string FileText { get; private set; }

    /// <summary>
    /// Set once the designer has written the resources.
    /// </summary>
    public bool Modified { get; private set; }

    [NotNull]
    public IResourceReader GetReader()
    {
      var resources = new Hashtable();
      if (FileText.Length == 0)
        return new ResourceSetReader(resources);
      try
      {
        using (var reader = new ResXResourceReader(new StringReader(FileText)))
          foreach (DictionaryEntry entry in reader)
            resources[entry.Key] = entry.Value;
      }
      catch (Exception)
      {
        myDesignerState.Value = ExternalDesignerState.FATAL_ERROR;
        throw;
      }
      return new ResourceSetReader(resources);
    }

    [NotNull]
    public IResourceWriter GetWriter() => new Writer(this);

    /// <summary>
    /// A .resx writer whose text replaces the file text when it is generated.
    /// </summary>
    private class Writer : IResourceWriter
    {
      [NotNull] private readonly ResourceFile myFile;
      [NotNull] private readonly StringWriter myText = new StringWriter();
      [NotNull] private readonly ResXResourceWriter myWriter;
      private bool myGenerated;

      public Writer([NotNull] ResourceFile file)
      {
        myFile = file;
        myWriter = new ResXResourceWriter(myText);
      }

      public void AddResource(string name, string value) => myWriter.AddResource(name, value);
      public void AddResource(string name, object value) => myWriter.AddResource(name, value);
      public void AddResource(string name, byte[] value) => myWriter.AddResource(name, value);

      public void Generate()
      {
        if (myGenerated)
          return;
        myGenerated = true;
        myWriter.Generate();
        myFile.FileText = myText.ToString();
        myFile.Modified = true;
      }

      public void Close()
      {
        Generate();
        myWriter.Close();
      }

      public void Dispose() => Close();
    }

    /// <summary>
    /// Reads the entries read from the text.
    /// </summary>
    private class ResourceSetReader : IResourceReader
    {
      [NotNull] private readonly Hashtable myResources;

      public ResourceSetReader([NotNull] Hashtable resources)
      {
        myResources = resources;
      }

      public IDictionaryEnumerator GetEnumerator() => myResources.GetEnumerator();
      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

      public void Close()
      {
      }

      public void Dispose()
      {
      }
    }
  }
}
