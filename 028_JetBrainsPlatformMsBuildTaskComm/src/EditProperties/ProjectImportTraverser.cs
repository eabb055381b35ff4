/*
 * Collects the project file and every file it imports, directly or through other imports. It reads
 * each file's XML and follows Import elements whose Condition holds for the given project
 * instance. The walk runs once, in the constructor. GetRelatedFiles returns a list copy of the
 * visited set, root file included, in no guaranteed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Util.Logging;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.EditProperties
{
  public class ProjectImportTraverser
  {
    private readonly ProjectInstance myProjectInstance;
    private readonly HashSet<MsBuildPath> myTraversdFiles = new HashSet<MsBuildPath>();

    public ProjectImportTraverser([NotNull] MsBuildPath projectFilePath, ProjectInstance projectInstance)
    {
      myProjectInstance = projectInstance;
      Traverse(projectFilePath);
    }

    public IList<MsBuildPath> GetRelatedFiles()
    {
      return myTraversdFiles.ToList();
    }

    private void Traverse(MsBuildPath filePath)
    {
      if (myTraversdFiles.Contains(filePath))
        return;

      // Marking the file before reading it stops cycles: a file that imports itself, or A
      // importing B importing A, is read only once.
      myTraversdFiles.Add(filePath);
      Logger.CatchIgnore(() =>
      {
        using(var stream = new FileStream(filePath.FullPath, FileMode.Open, FileAccess.Read))
        {
          var xmlDocument = new System.Xml.XmlDocument();
          // With no resolver, external DTDs and entities referenced by the file are not fetched.
          xmlDocument.XmlResolver = null;
          xmlDocument.Load(stream);
          var importElements = xmlDocument.GetElementsByTagName("Import");
          foreach (System.Xml.XmlElement xmlElement in importElements)
          {
            var projectAttribute = xmlElement.Attributes["Project"];
            if (projectAttribute == null)
              continue;

            var conditionAttribute = xmlElement.Attributes["Condition"];
            // The condition is evaluated as an MSBuild condition expression
            // against the properties and items of the project instance
            if (conditionAttribute != null && !myProjectInstance.EvaluateCondition(conditionAttribute.Value))
              continue;

            // Properties in the Project value are expanded from the instance. A relative result is
            // then resolved against the importing file's directory, not the root project's.
            var projectPath = myProjectInstance.ExpandString(projectAttribute.Value);
            var path = new MsBuildPath(projectPath);
            if (path.IsEmpty)
              continue;

            path = path.EnsureAbsolute(filePath.Directory);
            if (!path.ExistsFile)
              continue;

            Traverse(path);
          }
        }
      });
    }

    private bool IsTrue(string value)
    {
      return string.Equals(value.Trim(), "true", StringComparison.CurrentCultureIgnoreCase);
    }
  }
}
