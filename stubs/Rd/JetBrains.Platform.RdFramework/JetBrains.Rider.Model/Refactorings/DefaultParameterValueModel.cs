// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.DefaultParameterValueModel): the
// value a changed signature passes for a new parameter at the existing calls. Plain: it keeps what it is given; its
// properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class DefaultParameterValueModel : RdRefactoringPage
  {
    public DefaultParameterValueModel(string title, string description, string defaultLabelText, bool isUniqueVisible, string uniqueValueText, bool isDefaultVisible, bool isLocalVisible) : base(title, description)
    {
      Selection = Property("selection", default(DefaultParameterSelection));
      DefaultLabelText = defaultLabelText;
      IsUniqueVisible = isUniqueVisible;
      UniqueValueText = uniqueValueText;
      IsDefaultVisible = isDefaultVisible;
      IsLocalVisible = isLocalVisible;
      SpecifyValueText = Property("specifyValueText", "");
    }

    public RdProperty<DefaultParameterSelection> Selection { get; }
    public string DefaultLabelText { get; }
    public bool IsUniqueVisible { get; }
    public string UniqueValueText { get; }
    public bool IsDefaultVisible { get; }
    public bool IsLocalVisible { get; }
    public RdProperty<string> SpecifyValueText { get; }
  }
}
