// Stand-in for the IDE front end's protocol model
// (JetBrains.Rider.Model.Refactorings.SafeDeleteOverridableMemberModel): what a safe delete of an overridable member
// removes. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class SafeDeleteOverridableMemberModel : RdRefactoringPage
  {
    public SafeDeleteOverridableMemberModel(string title, string description, string baseName, bool enableInheritor) : base(title, description)
    {
      BaseName = baseName;
      EnableInheritor = enableInheritor;
      ReplaceType = Property("replaceType", SafeDeleteOverridableMemberEnum.WHOLE_HEIRARCHY);
    }

    public string BaseName { get; }
    public bool EnableInheritor { get; }
    public RdProperty<SafeDeleteOverridableMemberEnum> ReplaceType { get; }
  }
}
