/*
 * Adds and removes build configurations of an MSBuild project, where each configuration lives in a
 * property group conditioned on '$(Configuration)|$(Platform)'. Execute first maps existing
 * configurations to their property groups with MsBuildProjectConfigurationSearcher. It then
 * handles every entry in myContext.Add before every entry in myContext.Remove, both against that
 * same map taken before any change. A new group can copy the properties of a base configuration,
 * after which AssignProperties writes the output path and platform target.
 */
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
    /// <summary>
    /// These are skipped when copying from a base configuration because AssignProperties writes its
    /// own values for them; names compare ignoring case.
    /// </summary>
    private static readonly HashSet<string> ourSpecialProperties = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
      "PlatformTarget",
      "OutputPath"
    };

    private static readonly string ourAnyCpuPlatform = "AnyCPU";

    private readonly Project myProject;
    private readonly RdModifyConfigurationsContext myContext;

    public ModifyConfigurationsAction(Project project, RdModifyConfigurationsContext context)
    {
      myProject = project;
      myContext = context;
    }

    public void Execute()
    {
      var finder = new MsBuildProjectConfigurationSearcher();
      var configurations = finder.Visit(myProject).ToDictionary(x => x.First, x => x.Second);

      foreach (var addConfigurationItem in myContext.Add)
      {
        var name = addConfigurationItem.Name;
        // Adding a name the project already defines fails this assertion.
        Assertion.Assert(!configurations.ContainsKey(name), "Configuration already exists");

        var newPropertyGroup = myProject.Xml.AddPropertyGroup();
        // For example, Release and x64 give the condition '$(Configuration)|$(Platform)' ==
        // 'Release|x64'.
        newPropertyGroup.Condition = string.Format("'$(Configuration)|$(Platform)' == '{0}|{1}'", name.Configuration, name.Platform);

        var baseName = addConfigurationItem.BaseName;

        if (baseName != null)
        {
          // A base name not found in the map leaves the new group without copied properties.
          var existingPropertyGroup = configurations.GetValueSafe(baseName);
          if (existingPropertyGroup != null)
          {
            foreach (var existingProperty in existingPropertyGroup.Properties)
            {
              if (ourSpecialProperties.Contains(existingProperty.Name))
                continue;

              var newProperty = newPropertyGroup.AddProperty(existingProperty.Name, existingProperty.Value);
              // Each copied property keeps its own condition and label.
              newProperty.Condition = existingProperty.Condition;
              newProperty.Label = existingProperty.Label;
            }
          }
        }

        AssignProperties(name, newPropertyGroup);
      }

      foreach (var removeConfigurationItem in myContext.Remove)
      {
        var propertyGroup = configurations.GetValueSafe(removeConfigurationItem);
        // Only groups that belong to the project file itself are deleted; a configuration defined
        // in an imported file stays in place.
        if (propertyGroup != null && propertyGroup.ContainingProject == myProject.Xml)
        {
          propertyGroup.Parent.RemoveChild(propertyGroup);
        }
      }
    }

    private static void AssignProperties(RdProjectConfiguration configuration, ProjectPropertyGroupElement propertyGroup)
    {
      // The Sdk value is read by reflection; when the project root has a non-empty Sdk, nothing is
      // added to the group.
      var sdkProperty = propertyGroup.ContainingProject.GetFieldOrPropertyValue("Sdk") as string;

      if (!sdkProperty.IsNullOrEmpty())
        return;

      // Example: Debug|AnyCPU gives OutputPath bin\Debug\, while Debug|x64 gives bin\x64\Debug\
      // and PlatformTarget x64; the AnyCPU test ignores case.
      if (System.StringComparer.OrdinalIgnoreCase.Equals(configuration.Platform, ourAnyCpuPlatform))
      {
        propertyGroup.AddProperty("OutputPath", $"bin\\{configuration.Configuration}\\");
      }
      else
      {
        propertyGroup.AddProperty("OutputPath", $"bin\\{configuration.Platform}\\{configuration.Configuration}\\");
        propertyGroup.AddProperty("PlatformTarget", configuration.Platform);
      }
    }
  }
}
