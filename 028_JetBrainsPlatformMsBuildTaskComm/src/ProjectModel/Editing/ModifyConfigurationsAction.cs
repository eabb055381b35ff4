/*
 * Adds and removes build configurations in a project's own XML, where each configuration is a
 * PropertyGroup conditioned on a Configuration|Platform pair. Execute first maps every
 * configuration found by MsBuildProjectConfigurationSearcher to its property group, then handles
 * the Add list before the Remove list. That map is built once, so configurations added in the same
 * call are neither checked against later Adds nor found by Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Reflection;
using JetBrains.Util;


namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public class ModifyConfigurationsAction
  {
    public ModifyConfigurationsAction(Project project, RdModifyConfigurationsContext context)
    {
      myProject = project;
      myContext = context;
    }


    public void Execute()
    {
      // add it project xml since property from Imports are added into ProjectProperties collection as well
      Dictionary<RdProjectConfiguration, ProjectPropertyGroupElement> configurationPropertyGroups = new MsBuildProjectConfigurationSearcher().Visit(myProject).ToDictionary(x => x.First, x => x.Second);

      foreach (var item in myContext.Add)
      {
        var name = item.Name;

        // An Add for a pair that already has a property group fails this assertion.
        Assertion.Assert(!configurationPropertyGroups.ContainsKey(name), "Configuration already exists");

        var config = myProject.Xml.AddPropertyGroup();
        // For example, Release and x64 give the condition '$(Configuration)|$(Platform)' ==
        // 'Release|x64'.
        config.Condition = $"'$(Configuration)|$(Platform)' == '{name.Configuration}|{name.Platform}'";

        var baseName = item.BaseName;
        if (baseName != null)
        {
          var basePropertyGroup = configurationPropertyGroups.GetValueSafe(baseName);
          if (basePropertyGroup != null)
            foreach (ProjectPropertyElement element in basePropertyGroup.Properties)
              if (!ourSpecialProperties.Contains(element.Name))
              {
                var property = config.AddProperty(element.Name, element.Value);
                property.Condition = element.Condition;
                property.Label = element.Label;
              }
        }

        AssignProperties(name, config);
      }

      foreach (RdProjectConfiguration itemName in myContext.Remove)
      {
        var propertyGroup = configurationPropertyGroups.GetValueSafe(itemName);
        // A group found only in an imported file is left in place, since only the root file is
        // edited.
        if (propertyGroup != null && propertyGroup.ContainingProject == myProject.Xml)
          propertyGroup.Parent.RemoveChild(propertyGroup);
      }
    }

    private static void AssignProperties(RdProjectConfiguration configuration, ProjectPropertyGroupElement propertyGroup)
    {
      // When the containing root element reports a non-empty Sdk value, no output properties are
      // written. Otherwise Release|AnyCPU, in any casing, gets OutputPath bin\Release\, while
      // Release|x64 gets bin\x64\Release\ plus PlatformTarget x64.
      var sdk = propertyGroup.ContainingProject.GetFieldOrPropertyValue("Sdk") as string;
      if (!sdk.IsNullOrEmpty()) return;

      if (StringComparer.OrdinalIgnoreCase.Equals(configuration.Platform, ourAnyCpuPlatform))
        propertyGroup.AddProperty("OutputPath", $"bin\\{configuration.Configuration}\\");
      else
      {
        propertyGroup.AddProperty("OutputPath", $"bin\\{configuration.Platform}\\{configuration.Configuration}\\");
        propertyGroup.AddProperty("PlatformTarget", configuration.Platform);
      }
    }

    private readonly Project myProject;
    private readonly RdModifyConfigurationsContext myContext;
    private static readonly HashSet<string> ourSpecialProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "PlatformTarget", "OutputPath" };
    private static readonly string ourAnyCpuPlatform = "AnyCPU";
  }
}
