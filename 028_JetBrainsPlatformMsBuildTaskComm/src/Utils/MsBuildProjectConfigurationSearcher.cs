/*
 * Finds the configuration/platform pairs a project defines by scanning the conditions of property
 * groups in the project file and in each file it imports. ParseCondition pulls the two names out
 * of conditions such as "'$(Configuration)|$(Platform)' == 'Release|x64'". VisitInternal pairs
 * each parsed configuration with its property group. CollectProjectConfigurations keeps only the
 * configurations, so groups from different files that define the same pair collapse into one entry
 * whenever RdProjectConfiguration instances compare equal.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public class MsBuildProjectConfigurationSearcher : MsBuildProjectFilesVisitor<Pair<RdProjectConfiguration, ProjectPropertyGroupElement>>
  {
    /// <summary>
    /// The pattern is not anchored and matches case-insensitively, so a test like
    /// "'$(configuration)|$(platform)'=='Debug|x86'" is also found inside a longer condition. The
    /// first quoted name is captured as configuration and the second as platform.
    /// </summary>
    public static Regex Matcher = new Regex(@"'\$\(Configuration\)\|\$\(Platform\)'\s*==\s*'(?<configuration>[\w\d\s-_]+)\|(?<platform>[\w\d\s-_]+)'", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public ICollection<RdProjectConfiguration> CollectProjectConfigurations(Project project)
    {
      var hashSet = new HashSet<RdProjectConfiguration>();
      foreach (var p in Visit(project)) 
        hashSet.Add(p.First);
      return hashSet;
    }

    protected override void VisitInternal(ProjectRootElement element, bool isImported, HashSet<Pair<RdProjectConfiguration, ProjectPropertyGroupElement>> result)
    {
      var propertyGroups = element.PropertyGroups;
      foreach (var propertyGroup in propertyGroups)
      {
        var condition = propertyGroup.Condition;
        // Property groups without a condition never describe a configuration, so they are skipped.
        if (condition.IsNullOrEmpty())
          continue;

        var pattern = ParseCondition(condition);
        if (pattern != null)
          result.Add(Pair.Of(pattern, propertyGroup));
      }
    }

    [CanBeNull]
    public static RdProjectConfiguration ParseCondition(string condition)
    {
      var match = Matcher.Match(condition);
      if (!match.Success)
        return null;
      
      var cfg = match.Groups["configuration"].Value;
      var platform = match.Groups["platform"].Value;
      if (cfg.IsNullOrEmpty() || platform.IsNullOrEmpty())
        return null;
      
      return new RdProjectConfiguration(cfg, platform);
    }
  }
}
