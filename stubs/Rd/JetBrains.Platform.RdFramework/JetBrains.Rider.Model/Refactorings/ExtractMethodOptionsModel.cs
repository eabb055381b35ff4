// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.ExtractMethodOptionsModel): the
// options of an extracted method: its name, return value, modifiers, access, parameters and a preview. Plain: it keeps
// what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  /// <summary>
  /// Imitates the IDE's extract-method options page. Choices fixed at construction are plain
  /// booleans and a list. Editable choices are protocol properties that start at defaults: private
  /// access, private enabled, an empty preview, index 0 and false.
  /// </summary>
  public class ExtractMethodOptionsModel : RdRefactoringPage
  {
    public ExtractMethodOptionsModel(string title, string description, string newName, ExtractMethodParameterListModel parameters, bool nameEnabled, List<string> possibleReturnValues, bool returnComboEnabled, bool canMakeStatic, bool canChangeAccessRights, bool canMoveParameters) : base(title, description)
    {
      NewName = Property("newName", newName);
      NameEnabled = nameEnabled;
      PossibleReturnValues = possibleReturnValues;
      ReturnComboEnabled = returnComboEnabled;
      ReturnValueIndex = Property("returnValueIndex", default(int));
      CanMakeStatic = canMakeStatic;
      MakeStatic = Property("makeStatic", default(bool));
      CanMakeVirtual = Property("canMakeVirtual", default(bool));
      MakeVirtual = Property("makeVirtual", default(bool));
      CanChangeAccessRights = canChangeAccessRights;
      EnablePrivate = Property("enablePrivate", true);
      AccessRights = Property("accessRights", ExtractMethodVisibility.Private);
      CanMoveParameters = canMoveParameters;
      PreviewText = Property("previewText", "");
      Parameters = Property("parameters", parameters);
    }

    public RdProperty<string> NewName { get; }
    public bool NameEnabled { get; }
    public List<string> PossibleReturnValues { get; }
    public bool ReturnComboEnabled { get; }
    public RdProperty<int> ReturnValueIndex { get; }
    public bool CanMakeStatic { get; }
    public RdProperty<bool> MakeStatic { get; }
    public RdProperty<bool> CanMakeVirtual { get; }
    public RdProperty<bool> MakeVirtual { get; }
    public bool CanChangeAccessRights { get; }
    public RdProperty<bool> EnablePrivate { get; }
    public RdProperty<ExtractMethodVisibility> AccessRights { get; }
    public bool CanMoveParameters { get; }
    public RdProperty<string> PreviewText { get; }
    public RdProperty<ExtractMethodParameterListModel> Parameters { get; }
  }
}
