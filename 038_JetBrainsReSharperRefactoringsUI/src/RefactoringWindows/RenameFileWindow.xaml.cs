/*
 * Holds a validation rule for a proposed new file name and the code-behind of the embedded
 * rename-file view tied to RdRenameFileViewModel. The rule compares the input against the current
 * name, the current file's directory and its extension.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Refactorings.Rename.RenameFile;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.Util;
using JetBrains.Util.Storage;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class FileNameValidationRule : ValidationRule
  {
    private readonly FileSystemPath myPath;
    private readonly bool myAllowChangeExtension;
    private readonly string myCurrentName;

    public FileNameValidationRule(string currentName, FileSystemPath path, bool allowChangeExtension)
    {
      myPath = path;
      myAllowChangeExtension = allowChangeExtension;
      myCurrentName = currentName;
    }

    /// <summary>
    /// Checks run in order, and the first failure decides the result: null, empty, invalid
    /// characters, same as the current name, a file already at that location, then a changed
    /// extension. For example, renaming "a.txt" to "a.cs" with extension changes disallowed fails
    /// only at the last check.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (value == null)
        return new ValidationResult(false, "Validation error. Name required.");

      string inputName = value as string;
      // A value that is not a string passes without any further checks.
      if (inputName == null)
        return new ValidationResult(true, null);

      if (inputName.Length == 0)
        return new ValidationResult(false, "Name can not be an empty string");

      if (inputName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        return new ValidationResult(false, "Name is not a valid file name");

      // Object Equals on strings compares ordinally and is case-sensitive, so a name that differs
      // only in case is not rejected here.
      if (Equals(inputName, myCurrentName))
        return new ValidationResult(false, "Name is identical to current file name");

      // The target is resolved in the current file's directory, not relative to the working
      // directory.
      if (myPath.Directory.Combine(inputName).ExistsFile)
        return new ValidationResult(false, "File by specified location already exists");

      if (!myAllowChangeExtension && RelativePath.Parse(inputName).ExtensionNoDot != myPath.ExtensionNoDot)
        return new ValidationResult(false, "Extension change is not allowed");

      return new ValidationResult(true, null);
    }
  }

  /// <summary>
  /// Interaction logic for RenameFileWindow.xaml
  /// </summary>
  [View(ViewKind.Embedded)]
  public partial class RenameFileWindow : UserControl, IView<RdRenameFileViewModel>
  {
    public RenameFileWindow()
    {
      InitializeComponent();
    }
  }
}
