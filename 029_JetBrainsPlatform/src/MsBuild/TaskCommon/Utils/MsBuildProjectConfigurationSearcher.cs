/*
 * Finds the build configurations a project declares by reading the conditions of property groups
 * in the project file and in each import. A group counts when its condition has the usual
 * '$(Configuration)|$(Platform)' == 'X|Y' form. Each match becomes a configuration paired with its
 * group.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public class MsBuildProjectConfigurationSearcher : MsBuildProjectFilesVisitor<Pair<RdProjectConfiguration, ProjectPropertyGroupElement>>
  {
    /// <summary>
    /// Case-insensitive and tolerant of spaces around ==; the two named groups take the text on
    /// either side of the | inside the right-hand quotes.
    /// </summary>
    public static Regex Matcher = new Regex("'\\$\\(Configuration\\)\\|\\$\\(Platform\\)'\\s*==\\s*'(?<configuration>[\\w\\d\\s-_]+)\\|(?<platform>[\\w\\d\\s-_]+)'",
      RegexOptions.Compiled | RegexOptions.IgnoreCase);
    
    public ICollection<RdProjectConfiguration> CollectProjectConfigurations(Project project)
    {
      var projectConfigurations = new HashSet<RdProjectConfiguration>();
      var visitResult = Visit(project);
      foreach (var pair in visitResult)
      {
        // Only the configuration half of each pair is kept, and the set merges configurations that
        // compare equal across groups or files.
        projectConfigurations.Add(pair.First);
      }
      return projectConfigurations;
    }

    protected override void VisitInternal(ProjectRootElement element, bool isImported, HashSet<Pair<RdProjectConfiguration, ProjectPropertyGroupElement>> result)
    {
      var children = element.PropertyGroups;
      foreach (var child in children)
      {
        var condition = child.Condition;
        if (condition.IsNullOrEmpty())
          continue;
        var projectConfiguration = ParseCondition(condition);
        if (projectConfiguration != null)
        {
          result.Add(Pair.Of(projectConfiguration, child));
        }
      }
    }

    public static RdProjectConfiguration ParseCondition(string condition)
    {
      // For example, '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' gives Debug and AnyCPU. A
      // condition that tests only $(Configuration) does not match and yields null.
      var conditionMatch = Matcher.Match(condition);
      if (!conditionMatch.Success)
        return null;
      var configuration = conditionMatch.Groups["configuration"].Value;
      var platform = conditionMatch.Groups["platform"].Value;
      if (configuration.IsNullOrEmpty() || platform.IsNullOrEmpty())
        return null;
      return new RdProjectConfiguration(configuration, platform);
    }
  }
}
