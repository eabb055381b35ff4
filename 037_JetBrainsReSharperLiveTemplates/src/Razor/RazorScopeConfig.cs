/*
 * Shows a combo box of Razor languages headed by an ANY entry, and turns the chosen item into a
 * new Razor scope point, which is emitted on every selection change and again on Done.
 */
using System.Linq;
using System.Windows.Controls;
using JetBrains.Psi.Features.UIInteractive.Core.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Razor;
using JetBrains.Util;

namespace JetBrains.ReSharper.LiveTemplates.Razor
{
  public partial class RazorScopeConfig : ScopeOptionsUIBase
  {
    private readonly InRazorFile myRazorPoint;

    public RazorScopeConfig(InRazorFile razorPoint)
    {
      myRazorPoint = razorPoint;
      InitializeComponent();

      var razorLanguages = Languages.Instance.All.Where(b=>b.Is<RazorLanguage>()).ToList();
      // Keeps only the languages that no other listed Razor language reports IsLanguage for, so a
      // language is dropped when another entry counts as it.
      LanguageComboBox.ItemsSource = razorLanguages
        .Where(@_ => !razorLanguages.Except(@_).Any(__ => __.IsLanguage(@_)))
          .Prepend(KnownLanguage.ANY);

      // Falls back to the ANY entry when the point has no code-behind language.
      LanguageComboBox.SelectedItem = razorPoint.CodeBehindLanguage ?? KnownLanguage.ANY;
    }

    public override void Done()
    {
      EmitPoint();
    }

    private void EmitPoint()
    {
      // The as cast passes null for any selected item that is not a RazorLanguage.
      InvokeNewScopePoint(myRazorPoint.NewInstance(LanguageComboBox.SelectedItem as RazorLanguage));
    }

    private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      EmitPoint();
    }
  }
}
