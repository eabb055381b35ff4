// Stand-in for the IDE front end's protocol model
// (JetBrains.Rider.Model.Refactorings.SafeDeleteReplaceTypeUsagesModel): what a safe delete puts in place of a deleted
// type's usages. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class SafeDeleteReplaceTypeUsagesModel : RdRefactoringPage
  {
    public SafeDeleteReplaceTypeUsagesModel(string title, string description, string baseName, string inheritorName) : base(title, description)
    {
      BaseName = baseName;
      InheritorName = inheritorName;
      ReplaceType = Property("replaceType", SafeDeleteReplaceTypeUsagesEnum.RIPORT_ERROR);
    }

    public string BaseName { get; }
    public string InheritorName { get; }
    public RdProperty<SafeDeleteReplaceTypeUsagesEnum> ReplaceType { get; }
  }
}
