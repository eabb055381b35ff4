// Stand-in for the IDE's file templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates.FileTemplatesManagerBase): creates a file from a
// template: the UI subclass chooses the template and names the file; the file takes the template's text in the target
// folder. Plain: the template's fields are not expanded; the file is written to the folder's place on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Application.changes;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.LiveTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates
{
  public abstract class FileTemplatesManagerBase
  {
    protected FileTemplatesManagerBase(Lifetime lifetime, IActionManager actionManager, TemplateScopeManager scopeManager,
      LiveTemplatesManager liveTemplatesManager, IViewable<IScopeCategoryUIProvider> scopeCategoryUIProviders,
      IEnumerable<IFileTemplatesSupport> fileTemplateSupporters, ISettingsStore settingsStore, StoredTemplatesProvider storedTemplatesProvider,
      ChangeManager changeManager, IEnumerable<ISectionFilenameSelector> fileNameSelectors, BulbMenuComponent bulbMenuComponent,
      IMainWindowPopupWindowContext mainWindowPopupWindowContext)
    {
      QuickListSupports = fileTemplateSupporters.Select(support => support.QuickListSupport).ToList();
    }

    /// <summary>The quick lists of the languages that support file templates.</summary>
    protected IEnumerable<QuickListSupport> QuickListSupports { get; }

    /// <summary>The file's name for the template, or null when the user cancels.</summary>
    protected abstract string GetFileName(Template template, ProjectFolderWithLocation targetFolder);

    /// <summary>The template the user chooses among those of the points, or null when the user cancels.</summary>
    protected abstract Template GetTemplate(List<ITemplateScopePoint> realScopePoints, Func<Lifetime, DataContexts, IDataContext> dataContext);

    /// <summary>Makes the file in the folder: the path of the new file, or null when the user cancelled.</summary>
    public FileSystemPath CreateFileFromTemplate(ProjectFolderWithLocation targetFolder, List<ITemplateScopePoint> realScopePoints,
      Func<Lifetime, DataContexts, IDataContext> dataContext)
    {
      var template = GetTemplate(realScopePoints, dataContext);
      if (template == null) return null;
      var name = GetFileName(template, targetFolder);
      if (name == null) return null;
      var path = targetFolder.Location.Combine(name);
      File.WriteAllText(path.FullPath, template.Text);
      return path;
    }
  }
}
