/*
 * Builds WPF previews of code or text for refactoring windows. Each line becomes a horizontal
 * StackPanel in its own row of a Grid, and a narrow second column holds a matching strip for each
 * row. GetColoredWpfControls walks the tokens of a declaration and colours them from the file's
 * syntax highlighting. GetCustomTextPresentationControl splits plain text into lines and lets
 * AddRow swap marked substrings for view-model content. Both use GetPreviewRow for the strips, and
 * GetDefaultUIElement with GetColor to turn text attributes into WPF Runs and brushes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.UI.Components.Fonts;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.FileTypes;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.TextControl.WinFormsImpl;
using JetBrains.Util;
using JetBrains.Util.Extension;
using Color = System.Drawing.Color;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  internal class RefactoringsUIHelper
  {
    /// <summary>
    /// Returns null when the node has no source file, when its language has no syntax highlighting
    /// service, or when the editor manager has no text control for its project file. An optional
    /// getUIElement callback can replace any token with custom content.
    /// </summary>
    [CanBeNull]
    public UIElement GetColoredWpfControls([NotNull] ITreeNode declaration, System.Func<ITreeNode, object> getUIElement = null)
    {
      var file = declaration.GetSourceFile();
      if (file == null) return null;

      var solution = declaration.GetSolution();
      var syntaxHighlighting = solution.GetComponent<IProjectFileTypeServices>().TryGetService<ISyntaxHighlighting>(file.LanguageType);
      if (syntaxHighlighting == null) return null;

      // Despite its name, this holds a text control; its document supplies the offsets at which
      // highlighting is looked up.
      var projectFile = solution.GetComponent<JetBrains.IDE.IEditorManager>().TryGetTextControl(file.ToProjectFile());
      if (projectFile == null) return null;

      // A read-only, unthemed text control is created on a dummy frame only to read its default
      // attributes. If the result is not a TextControlImpl, empty TextAttributes are used instead.
      var windowFrame = WindowFrame.CreateDummyFrame(JetBrains.ReSharper.Resources.Shell.Shell.Instance.GetComponent<JetBrains.Application.Threading.IShellLocks>());
      var createParams = new CreateWinFormsTextControlParams(projectFile.Document, windowFrame, syntaxHighlighting) {ReadOnly = true, DoNotTheme = true};
      var textControlImpl = JetBrains.ReSharper.Resources.Shell.Shell.Instance.Components.TextControlManager().CreateTextControl(createParams) as TextControlImpl;

      var attributes = new TextAttributes();
      if (textControlImpl != null)
        attributes = textControlImpl.DefaultAttributes;
      var node = declaration.FirstChild;
      // The default background fills both the code grid and every preview strip, so the strip
      // column blends with the code.
      var brush = new SolidColorBrush(GetColor(attributes.BackgroundColor));
      var grid = new Grid
                 {
                   Background = brush
                 };

      var gridWidth = 20;
      var previewGrid = new Grid
                        {
                          Width = gridWidth,
                          VerticalAlignment = VerticalAlignment.Stretch
                        };
      var previewRowId = 0;
      var rowPanel = new StackPanel { Orientation = Orientation.Horizontal };
      var previewRow = GetPreviewRow(gridWidth, brush);
      HighlighterAttributes offsetAttributes;
      // Walks token by token from the first child and stops at the first token that starts at or
      // beyond the declaration's end offset, so text after the declaration is never shown.
      while (node != null && node.GetTreeTextRange().StartOffset.Offset < declaration.GetTreeTextRange().EndOffset.Offset)
      {
        var range = node.GetDocumentRange();
        // Only the token's start offset is sampled, so each token is drawn in a single colour
        // throughout.
        syntaxHighlighting.GetAttributesForOffset(projectFile, range.TextRange.StartOffset, out offsetAttributes);
        var textAttributes = offsetAttributes.Join(attributes);

        // A non-null callback result takes precedence over both newline handling and plain text
        // for that token.
        var uIElement = getUIElement != null ? getUIElement(node) : null;
        if (uIElement != null)
        {
          var rdContentControl = new ContentControl() {Content = uIElement};
          rowPanel.Children.Add(rdContentControl);
        }
        else if (node.IsWhitespaceToken() && StringUtil.IsNewLine(node.GetText()))
        {
          // A newline token closes the current line: its panel and strip take the next row index
          // in their grids, and fresh ones are started. As a result, previewRowId ends as the
          // number of closed lines.
          grid.RowDefinitions.Add(new RowDefinition());
          Grid.SetRow(rowPanel, previewRowId);
          previewGrid.RowDefinitions.Add(new RowDefinition());
          Grid.SetRow(previewRow, previewRowId);
          previewRowId++;
          grid.Children.Add(rowPanel);
          previewGrid.Children.Add(previewRow);

          rowPanel = new StackPanel {Orientation = Orientation.Horizontal};
          previewRow = GetPreviewRow(gridWidth, brush);
        }
        else
        {
          rowPanel.Children.Add(new TextBlock(GetDefaultUIElement(node.GetText(), textAttributes)) {Padding = new Thickness(0, 2, 0, 2)});
        }

        node = node.GetNextToken();
      }

      // Row panels sit in the default column 0 and the strip grid in column 1; both columns size
      // to their content.
      grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
      grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

      Grid.SetColumn(previewGrid, 1);
      Grid.SetRow(previewGrid, 0);
      // The strip grid spans every closed row, so its own rows line up with the code rows beside
      // it.
      Grid.SetRowSpan(previewGrid, previewRowId);
      grid.Children.Add(previewGrid);

      return grid;
    }

    [CanBeNull]
    public UIElement GetCustomTextPresentationControl(string text, List<RdSignalWithDescriptionViewModel> customTextElements)
    {
      // With a transparent background, the host window shows through the text and the strips
      // alike.
      var brush = new SolidColorBrush(GetColor(Color.Transparent));
      var grid = new Grid
                 {
                   Background = brush
                 };

      var gridWidth = 20;
      var previewGrid = new Grid
                        {
                          Width = gridWidth,
                          VerticalAlignment = VerticalAlignment.Stretch
                        };
      var previewRowId = 0;
      var rowPanel = new StackPanel {Orientation = Orientation.Horizontal};
      var previewRow = GetPreviewRow(gridWidth, brush);
      // Splitting on '\n' alone keeps any '\r' at line ends. For example, "a\nb" gives two rows,
      // and empty text gives one empty row.
      var lines = text.Split('\n');
      foreach (var @line in lines)
      {
        rowPanel = AddRow(@line, customTextElements);
        grid.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(rowPanel, previewRowId);
        previewGrid.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(previewRow, previewRowId);
        previewRowId++;
        grid.Children.Add(rowPanel);
        previewGrid.Children.Add(previewRow);

        previewRow = GetPreviewRow(gridWidth, brush);
      }

      grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
      grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

      Grid.SetColumn(previewGrid, 1);
      Grid.SetRow(previewGrid, 0);
      Grid.SetRowSpan(previewGrid, previewRowId);
      grid.Children.Add(previewGrid);

      return grid;
    }

    private StackPanel AddRow(string row, List<RdSignalWithDescriptionViewModel> customTextElements)
    {
      // Rows use the dialog font in black on transparent, not editor colours.
      var fontManager = JetBrains.ReSharper.Resources.Shell.Shell.Instance.GetComponent<IFontsManager>();
      var fontAttributes = new FontAttributes(fontManager.DialogFont.Value);
      var textAttributes = new TextAttributes(fontAttributes, Color.Black, Color.Transparent, Effect.EMPTY);

      var rowPanel = new StackPanel {Orientation = Orientation.Horizontal};
      var currentRow = row;

      if (customTextElements.Any() == false)
      {
        rowPanel.Children.Add(new TextBlock(GetDefaultUIElement(row, textAttributes)));
        return rowPanel;
      }

      // Elements are matched in list order, each against only what remains after the previous
      // match. Example: row "var x = Foo(y);" with elements "x" then "Foo" yields Run "var ",
      // element x, Run " = ", element Foo, and finally Run "(y);".
      foreach (var element in customTextElements)
      {
        var text = element.Text;
        var before = currentRow.SubstringBefore(text);
        var after = currentRow.SubstringAfter(text);
        // When the text before the marker equals the whole remaining row, the marker counts as
        // absent and the element is skipped. This includes an element whose text only occurs
        // before an earlier element's match.
        if (before.Equals(currentRow))
          continue;
        
        // Process text till point-in-text
        rowPanel.Children.Add(new TextBlock(GetDefaultUIElement(before, textAttributes)));

        if (before.Equals(currentRow))
          continue;
          
        // Process point-in-text
        var rdContentControl = new ContentControl {Content = element};
        rowPanel.Children.Add(rdContentControl);
        // Keeping only the text after the first occurrence lets a repeated marker be matched by a
        // later element.
        currentRow = after;
      }

      // Process text till end-of-text
      if (currentRow.IsNullOrEmpty() == false)
        rowPanel.Children.Add(new TextBlock(GetDefaultUIElement(currentRow, textAttributes)));

      return rowPanel;
    }

    private static DockPanel GetPreviewRow(int previewWidth, SolidColorBrush backgroundColor)
    {
      // Each strip is 1 to 10 pixels tall with a 1-pixel gap above and below, so strips stay thin
      // however tall their code row grows.
      return new DockPanel
             {
               Width = previewWidth,
               Background = backgroundColor,
               MaxHeight = 10,
               MinHeight = 1,
               VerticalAlignment = VerticalAlignment.Stretch,
               Margin = new Thickness(0, 1, 0, 1),
             };
    }

    private static Run GetDefaultUIElement(string token, TextAttributes textAttributes)
    {
      var foregroundColor = GetColor(textAttributes.Color);
      var backgroundColor = GetColor(textAttributes.BackgroundColor);
      var fontFamilyName = textAttributes.FontAttributes.FontFamily.Name;
      var fontFamily = new System.Windows.Media.FontFamily(fontFamilyName);

      // Token text is XML-unescaped before display, so "&lt;" shows as "<". No font size is set
      // here, so the Run inherits it from its container.
      var currentToken = XmlUtil.UnescapeXmlString(token);
      return new Run
             {
               Text = currentToken,
               Foreground = new SolidColorBrush(foregroundColor),
               Background = new SolidColorBrush(backgroundColor),
               FontFamily = fontFamily,
             };
    }

    private static System.Windows.Media.Color GetColor(Color color)
    {
      // Channels are copied one to one, alpha included, so Color.Transparent stays fully
      // transparent.
      return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
  }
}
