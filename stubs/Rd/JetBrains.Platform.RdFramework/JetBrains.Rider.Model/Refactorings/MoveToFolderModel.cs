// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.MoveToFolderModel): a move to
// another folder: the target folder, the options, the outcome of checking the folder and the chosen types, and the
// button that creates the folder and whether it is on. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class MoveToFolderModel : RdRefactoringPage
  {
    public MoveToFolderModel(string title, string description, string folderName) : base(title, description)
    {
      FolderName = Property("folderName", folderName);
      TextfieldValidationResult = Property("textfieldValidationResult", "");
      TreeValidationResult = Property("treeValidationResult", "");
      FixNamespaces = Property("fixNamespaces", true);
      FixVisibility = Property("fixVisibility", true);
      SearchInRelatedFiles = Property("searchInRelatedFiles", default(bool));
      MoveToSeparateFiles = Property("moveToSeparateFiles", default(bool));
      CreateFolderEnabled = Property("createFolderEnabled", default(bool));
      CreateClicked = Signal("createClicked");
    }

    public RdProperty<string> FolderName { get; }
    public RdProperty<string> TextfieldValidationResult { get; }
    public RdProperty<string> TreeValidationResult { get; }
    public RdProperty<bool> FixNamespaces { get; }
    public RdProperty<bool> FixVisibility { get; }
    public RdProperty<bool> SearchInRelatedFiles { get; }
    public RdProperty<bool> MoveToSeparateFiles { get; }
    public RdProperty<bool> CreateFolderEnabled { get; }
    public RdVoidSignal CreateClicked { get; }
  }
}
