/*
 * Attached string property that renders simple bold markup into a TextBlock's inlines, or as plain
 * text into a CheckBox's content. The text is split on single spaces, and a word counts as bold
 * only when it both starts with <b> and ends with </b>, compared case-insensitively under the
 * current culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public static class FormattedTextBehaviour
  {
    /// <summary>
    /// With an empty default, the change callback runs only once a different value is set.
    /// </summary>
    public static readonly DependencyProperty FormattedTextProperty =
      DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(FormattedTextBehaviour), 
            new UIPropertyMetadata("", FormattedTextChanged)
        );

    public static string GetFormattedText(DependencyObject obj)
    {
      return (string)obj.GetValue(FormattedTextProperty);
    }

    public static void SetFormattedText(DependencyObject obj, string value)
    {
      obj.SetValue(FormattedTextProperty, value);
    }

    private static void FormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var textblock = sender as TextBlock;
      if (textblock != null)
      {
        var formattedText = e.NewValue as String;

        // A null value leaves the inlines untouched, while an empty string clears them.
        if (formattedText == null)
          return;

        textblock.Inlines.Clear();
        if (formattedText.Equals(""))
          return;

        // Each word gets a trailing space, so the output ends with one. A bold span over several
        // words is not matched: "<b>two words</b>" splits into "<b>two" and "words</b>", and both
        // show with their tags.
        var words = formattedText.Split(' ');
        foreach (string w in words)
        {
          if (w.StartsWith("<b>", true, System.Globalization.CultureInfo.CurrentCulture) &&
              w.EndsWith("</b>", true, System.Globalization.CultureInfo.CurrentCulture))
            //It is separated by space ' ', so we can easily make everything between <b>, </b> as bold.
            textblock.Inlines.Add(new Bold(new Run(w.Replace("<b>", "").Replace("</b>", "") + " ")));
          else
            textblock.Inlines.Add(new Run(w + " "));
        }
      }
      else
      {
        var checkBox = sender as CheckBox;
        if (checkBox == null)
          return;

        var formattedText = e.NewValue as String;

        if (formattedText == null)
          return;

        if (formattedText.Equals(""))
          return;

        // Words are appended to whatever Content already holds, with tags stripped and no bold
        // formatting.
        var words = formattedText.Split(' ');
        foreach (string w in words)
        {
          if (w.StartsWith("<b>", true, System.Globalization.CultureInfo.CurrentCulture) &&
              w.EndsWith("</b>", true, System.Globalization.CultureInfo.CurrentCulture))
            //It is separated by space ' ', so we can easily make everything between <b>, </b> as bold.
            checkBox.Content += (w.Replace("<b>", "").Replace("</b>", "") + " ");
          else
            checkBox.Content += (w + " ");
        }
      }
    }
  }
}
