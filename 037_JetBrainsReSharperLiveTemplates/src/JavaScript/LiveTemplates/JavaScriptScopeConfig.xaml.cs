/*
 * Edits the options of a JavaScript template scope point in a WPF panel. Two version combo boxes
 * and a TypeScript check box are filled from the given point. Every edit, and the final Done call,
 * builds a fresh point from the current control values and hands it to InvokeNewScopePoint. The
 * given point is not changed; it supplies the starting values and, through NewInstance, each
 * replacement.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Psi.Features.UIInteractive.Core.LiveTemplates.Scope;
using JetBrains.ReSharper.Psi.JavaScript.Util;
using JetBrains.Util;

namespace JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates
{
    public partial class JavaScriptScopeConfig : ScopeOptionsUIBase
    {
        /// <summary>
        /// Serves as the factory for replacement points. EmitPoint reads it, so the constructor
        /// assigns it before InitializeComponent and before any control value is set.
        /// </summary>
        private readonly InJavaScriptFile myJsPoint;

        public JavaScriptScopeConfig(InJavaScriptFile csPoint)
        {
            this.myJsPoint = csPoint;
            InitializeComponent();

            // Both lists offer every enumerated language level except EcmaScript3, so neither
            // bound can be set to that level here.
            MinVersionComboBox.ItemsSource =
                JavaScriptLanguageLevel.EnumerateVersions().Except(JavaScriptLanguageLevel.EcmaScript3);
            MinVersionComboBox.SelectedItem = csPoint.MinimumJsLanguageVersion;

            MaxVersionComboBox.ItemsSource =
                JavaScriptLanguageLevel.EnumerateVersions().Except(JavaScriptLanguageLevel.EcmaScript3);
            MaxVersionComboBox.SelectedItem = csPoint.MaximumJsLanguageVersion;

            AllowInTypeScriptCheckBox.IsChecked = csPoint.AvailableInTypeScript;
        }

        public override void Done()
        {
            EmitPoint();
        }

        private void EmitPoint()
        {
            // Passes the controls' current values in the order minimum, maximum, TypeScript flag,
            // with the fourth argument fixed to false.
            InvokeNewScopePoint(myJsPoint.NewInstance(
                (JavaScriptLanguageLevel)MinVersionComboBox.SelectedItem,
                (JavaScriptLanguageLevel)MaxVersionComboBox.SelectedItem,
                (bool)AllowInTypeScriptCheckBox.IsChecked,
                false));
        }

        private void VersionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EmitPoint();
        }

        private void AllowInTypeScriptCheckBox_CheckedChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            EmitPoint();
        }
    }
}
