/*
 * When its root loads, TextBoxWithError builds a completion text editor and places it in its host.
 * The editor is a TranslateCompletionEdit, wired to the bound RdEditableTextViewModel. The editor
 * mirrors the model's text and rebuilds its completion items whenever the model's list changes. It
 * shows the model's validation result as a border colour, a tooltip and a corner icon drawn by
 * ImageAdorner. The lifetime handed out by WhenLoaded bounds the editor's subscriptions and
 * disposes its settings. The last validation state is cached because it can only be drawn once the
 * editor's template provides its Border.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using JetBrains.Application.Icons;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.UI;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Extensions.AvalonEx;
using JetBrains.Util.Extension;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class TextBoxWithError
  {
    /// <summary>
    /// Read only at load time: a non-empty description gives the editor a 5-pixel left margin.
    /// </summary>
    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
      "Description", typeof(string), typeof(TextBoxWithError), new PropertyMetadata(null));

    /// <summary>
    /// Declared as RdTextViewModel, but only an RdEditableTextViewModel instance is wired; any
    /// other type casts to null, and SetProperties then returns without binding anything.
    /// </summary>
    public static readonly DependencyProperty TextViewControlModelProperty = DependencyProperty.Register(
      "TextViewControlModel",
      typeof(Rider.Model.Refactorings.RdTextViewModel), typeof(TextBoxWithError), new PropertyMetadata(null));

    public TextBoxWithError()
    {
      InitializeComponent();

      // Everything created in this callback is scoped to the lifetime lt, so subscriptions end and
      // settings are disposed when that lifetime terminates.
      Root.WhenLoaded(lt =>
        {
          // The host is emptied first, so any previous editor is detached before a new one is
          // built.
          CompletionPickerEditHost.Child = null;
          var completionPickerEditComponents = Shell.Instance.GetComponent<CompletionPickerEditComponents>();
          var translateCompletionEdit = new TranslateCompletionEdit(completionPickerEditComponents, lt);

          if (TextViewControlModel != null)
          {
            var completionViewModel = TextViewControlModel as Rider.Model.Refactorings.RdEditableTextViewModel;
            translateCompletionEdit.SetProperties(completionViewModel);
          }

          IsEnabledChanged += (e, t) =>
            {
              var isEnabled = (bool) t.NewValue;
              translateCompletionEdit.IsEnabled = isEnabled;
            };

          if (!Description.IsNullOrEmpty())
            translateCompletionEdit.Margin = new Thickness(5, 0, 0, 0);

          // IsEnabledChanged only reports later changes, so the current state is copied once here.
          translateCompletionEdit.IsEnabled = IsEnabled;
          translateCompletionEdit.TabIndex = 0;

          CompletionPickerEditHost.Child = translateCompletionEdit;

          // Disposes whatever settings object the editor holds when lt ends; these are the
          // settings GetSettings created if SetProperties ran.
          lt.AddAction(() => translateCompletionEdit.Settings.Value.Dispose());
        }
      );
    }

    [Bindable(true), CanBeNull]
    public Rider.Model.Refactorings.RdTextViewModel TextViewControlModel
    {
      get => (Rider.Model.Refactorings.RdTextViewModel) GetValue(TextViewControlModelProperty);

      set => SetValue(TextViewControlModelProperty, value);
    }

    [Bindable(true)]
    public string Description
    {
      get => (string) GetValue(DescriptionProperty);

      set => SetValue(DescriptionProperty, value);
    }
  }

  /// <summary>
  /// Draws a 16x16 icon near the top-right corner of the adorned element; it is used to mark error
  /// and warning states.
  /// </summary>
  internal class ImageAdorner : System.Windows.Documents.Adorner
  {
    private readonly System.Windows.Media.ImageSource myImageSource;

    public ImageAdorner([NotNull] UIElement adornedElement,
      System.Windows.Media.ImageSource imageSource) // to attach to specific Control 
      : base(adornedElement)
    {
      myImageSource = imageSource;
    }

    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {
      var size = AdornedElement.RenderSize;
      // For an element 200 wide the image occupies x 188 to 204 and y -4 to 12, so it overhangs
      // the right and top edges by 4 pixels.
      drawingContext.DrawImage(myImageSource,
        new Rect(new Point(size.Width - 12, -4), new Size(16, 16)));
    }
  }

  /// <summary>
  /// Extends the completion picker editor with validation visuals and with completion items fed
  /// from the Rider refactoring model.
  /// </summary>
  internal class TranslateCompletionEdit : CompletionPickerEditWpf
  {
    private readonly System.Windows.Media.ImageSource myError;
    private readonly System.Windows.Media.ImageSource myWarning;
    /// <summary>
    /// Adorners currently attached to this control's adorner layer; they are kept here so the next
    /// Validate can remove them and SetColors can hide them while disabled.
    /// </summary>
    private readonly List<System.Windows.Documents.Adorner> myCurrentAdorners;
    /// <summary>
    /// Last validation message and state. GetSettings and model changes fill them, and
    /// OnApplyTemplate replays them once the template exists.
    /// </summary>
    private string myValidationMessage;
    private Rider.Model.Refactorings.ValidationStates myValidationStates;

    public TranslateCompletionEdit([NotNull] CompletionPickerEditComponents components, Lifetime lifetime)
      : base(components, lifetime)
    {
      var iconManager = Shell.Instance.GetComponent<IThemedIconManager>();
      myError = iconManager.GetIcon<CommonThemedIcons.Error>().CurrentImageSource;
      myWarning = iconManager.GetIcon<CommonThemedIcons.Warning>().CurrentImageSource;
      // With AcceptsTab off, Tab moves focus instead of being typed into the editor.
      AcceptsTab = false;
      myCurrentAdorners = new List<System.Windows.Documents.Adorner>();
    }

    public void SetProperties(Rider.Model.Refactorings.RdEditableTextViewModel completionViewModel)
    {
      if (completionViewModel == null)
        return;

      // The initial text is assigned before binding, so the editor starts with the model's
      // InitialText.
      Text.Value = completionViewModel.InitialText;
      Text.Bind(myLifetime, completionViewModel.Text);
      // Building the settings also caches the current validation result and subscribes to
      // completion and validation changes.
      Settings.Value = GetSettings(completionViewModel);

      ToolTip = null;

      // Every time the editor gains focus, its whole text is selected.
      GotFocus += (e, x) => SelectAll();
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      FocusVisualStyle = null;

      var border = GetTemplateChild("Border") as Border;
      var label = GetTemplateChild("LabelText") as TextBlock;
      var image = GetTemplateChild("QuickSearchImage") as Image;

      // If any of the three template parts is missing, the default template look is kept and no
      // validation visuals are drawn.
      if (image == null || border == null || label == null)
        return;

      // Replays the cached validation result, which may have arrived before the Border existed.
      Validate(myValidationStates, myValidationMessage);

      SetColors(border, IsEnabled);

      // The label and search image are hidden rather than removed, so they still take up layout
      // space.
      label.Opacity = 0;
      image.Visibility = Visibility.Hidden;
      IsEnabledChanged += (e, t) =>
        {
          var isEnabled = (bool) t.NewValue;
          SetColors(border, isEnabled);
        };
    }

    /// <summary>
    /// Enabled gives a black border at 0.4 opacity, black text and a white background. Disabled
    /// gives 0.2 opacity, a semi-transparent black border, and sets the foreground and background
    /// to null. Adorners are made fully transparent while disabled.
    /// </summary>
    private void SetColors(Border border, bool isEnabled)
    {
      border.Opacity = isEnabled ? 0.4 : 0.2;
      Foreground = isEnabled ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)) : null;
      border.BorderBrush = isEnabled
        ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))
        : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(125, 0, 0, 0));
      Background = isEnabled ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)) : null;

      foreach (var adorner in myCurrentAdorners)
        adorner.Opacity = isEnabled ? 1 : 0;
    }

    /// <summary>
    /// Builds picker settings that contain a GotoByNameModel. On every change to the model's
    /// completion list, that model's items are rebuilt through IShellLocks.ExecuteOrQueue. The
    /// settings also select all text when a completion is accepted. The current validation result
    /// is read immediately and then tracked, all scoped to myLifetime.
    /// </summary>
    private CompletionPickerSettings GetSettings(Rider.Model.Refactorings.RdEditableTextViewModel completionViewModel)
    {
      var settings = new CompletionPickerSettings();

      var iconHost = Shell.Instance.GetComponent<IconHostBase>();

      var completion = new Application.UI.Controls.GotoByName.GotoByNameModel(myLifetime);

      completionViewModel.CompletionList.Change.Advise(myLifetime, e =>
        {
          // Notifications arriving after the lifetime has ended are ignored, so no work is queued
          // for a torn-down editor.
          if (myLifetime.IsTerminated)
            return;

          Shell.Instance.GetComponent<IShellLocks>().ExecuteOrQueue(myLifetime, "FilterText::Change", () =>
            {
              // The item list is cleared and then refilled, so each change replaces it entirely;
              // each entry pairs the item's label with its translated text and an icon converted
              // by IconHostBase.
              completion.Items.Clear();
              completion.Items.AddRange(
                completionViewModel.CompletionList.Value.Items.Select(item =>
                  new Application.UI.Controls.JetPopupMenu.Detail.JetPopupMenuItem(item.Label,
                    new Application.UI.Controls.JetPopupMenu.SimpleMenuItem(item.TranslatedText,
                      iconHost.UnTransform(item.Icon), null))));
            }
          );
        }
      );

      myValidationMessage = completionViewModel.ValidationResult.Value.ResultMessage;
      myValidationStates = completionViewModel.ValidationResult.Value.State;
      completionViewModel.ValidationResult.Change.Advise(myLifetime, e =>
        {
          // While disabled, updates are dropped and the cache is not refreshed, so the control
          // keeps showing the last state received while enabled.
          if (!IsEnabled)
            return;
          myValidationMessage = e.ResultMessage;
          myValidationStates = e.State;
          Validate(myValidationStates, myValidationMessage);
        }
      );

      settings.CompletionModel.Value = completion;
      settings.IsSelectingAllTextOnCompletion.Value = true;

      return settings;
    }

    /// <summary>
    /// Needs the template's Border, so nothing happens before the template is applied. Otherwise it
    /// sets the tooltip, removes earlier adorners, and colours the border by state. Error shows red
    /// with the error icon, Warning shows amber with the warning icon, and Success shows black with
    /// no icon.
    /// </summary>
    private void Validate(Rider.Model.Refactorings.ValidationStates validationStates, string validationMessage)
    {
      var border = GetTemplateChild("Border") as Border;
      if (border == null)
        return;

      ToolTip = validationMessage;

      foreach (var currentAdorner in myCurrentAdorners)
        System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Remove(currentAdorner);

      myCurrentAdorners.Clear();

      switch (validationStates)
      {
        case Rider.Model.Refactorings.ValidationStates.Error:
          border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
          var adorner = new ImageAdorner(this, myError);
          myCurrentAdorners.Add(adorner);
          System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Add(adorner);
          break;
        case Rider.Model.Refactorings.ValidationStates.Warning:
          border.BorderBrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 202, 1));
          var warn = new ImageAdorner(this, myWarning);
          myCurrentAdorners.Add(warn);
          System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Add(warn);
          break;
        case Rider.Model.Refactorings.ValidationStates.Success:
          border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
          break;
        default:
          // Any state other than Error, Warning or Success throws, after the tooltip has been set
          // and the old adorners removed.
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
