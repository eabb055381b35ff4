/*
 * Collects the set of MSBuild files a project pulls in through Import elements, starting at the
 * project file and following imports recursively. The constructor runs the whole walk, so
 * GetRelatedFiles only copies the paths already gathered in myTraversedFiles. Each file is read as
 * plain XML. An import is followed only when its Condition, if present, is true for the given
 * ProjectInstance. Its Project value is then expanded against that instance, made absolute and
 * found to exist as a file. Errors while reading a file are swallowed by Logger.CatchIgnore, so an
 * unreadable file just ends that branch of the walk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Execution;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Platform.MsBuild.TaskCommon.EditProperties
{
  public class ProjectImportTraverser
  {
    private readonly ProjectInstance myProjectInstance;
    /// <summary>
    /// Also serves as the visited set: a path is added before its file is read, so import cycles
    /// and repeated imports stop at the second visit.
    /// </summary>
    private readonly HashSet<MsBuildPath> myTraversedFiles = new HashSet<MsBuildPath>();

    public ProjectImportTraverser(MsBuildPath projectFilePath, ProjectInstance projectInstance)
    {
      myProjectInstance = projectInstance;
      Traverse(projectFilePath);
    }

    /// <summary>
    /// Returns a fresh list on each call; the order comes from the HashSet and need not match
    /// import order.
    /// </summary>
    public IList<MsBuildPath> GetRelatedFiles()
    {
      return myTraversedFiles.ToList();
    }

    private void Traverse(MsBuildPath filePath)
    {
      if (myTraversedFiles.Contains(filePath))
        return;

      myTraversedFiles.Add(filePath);

      Logger.CatchIgnore(
          () =>
          {
            using (var fs = new FileStream(filePath.FullPath, FileMode.Open, FileAccess.Read))
            using (var reader = System.Xml.XmlReader.Create(fs, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore }))
            {
              var document = new System.Xml.XmlDocument();
              document.Load(reader);
              // Finds Import elements at any depth of the document, not only direct children of
              // the root.
              var imports = document.GetElementsByTagName("Import");

              foreach (System.Xml.XmlElement import in imports)
              {
                var projectAttr = import.Attributes["Project"];
                if (projectAttr != null)
                {
                  var condition = import.Attributes["Condition"];
                  if (condition != null)
                  {
                    // The condition is evaluated as an MSBuild condition expression against the
                    // properties and items of the instance.
                    if (!myProjectInstance.EvaluateCondition(condition.Value))
                      continue;
                  }

                  // Property references are replaced with the instance's values, e.g.
                  // $(Dir)\a.targets with Dir set to C:\x becomes C:\x\a.targets.
                  var projectValue = myProjectInstance.ExpandString(projectAttr.Value);
                  var path = new MsBuildPath(projectValue);
                  if (!path.IsEmpty)
                  {
                    // A relative import is made absolute with the importing file's path as the
                    // base.
                    path = path.EnsureAbsolute(filePath);
                    if (path.ExistsFile)
                      Traverse(path);
                  }
                }
              }
            }
          });
    }
  }
}
