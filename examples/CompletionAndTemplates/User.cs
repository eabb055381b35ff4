using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CompletionAndTemplates
{
  /// <summary>
  /// Plays the user at the dialogs the parts show: once the next form of the type is open (and painted), the action
  /// fills it in and closes it, as a user would by clicking. With a screenshot folder, the form is saved as a PNG first.
  /// </summary>
  public static class User
  {
    public static string ScreenshotFolder { get; set; }

    public static void Will<TForm>(Action<TForm> action) where TForm : Form
    {
      var timer = new Timer { Interval = 200 };
      timer.Tick += (sender, args) =>
      {
        var form = Application.OpenForms.OfType<TForm>().LastOrDefault(f => f.Visible);
        if (form == null) return;
        timer.Dispose();
        Screenshot(form);
        action(form);
      };
      timer.Start();
    }

    public static T Find<T>(Control parent, string name) where T : Control => (T) parent.Controls.Find(name, true).Single();

    public static T FindOfType<T>(Control parent) where T : Control =>
      parent.Controls.OfType<T>().FirstOrDefault() ?? parent.Controls.Cast<Control>().Select(FindOfType<T>).FirstOrDefault(found => found != null);

    /// <summary>Clicks the form's button of the name (OK, Cancel, ...).</summary>
    public static void Click(Form form, string name) => Find<Button>(form, name).PerformClick();

    /// <summary>Selects the row of the list whose first cell is the text (the others are unselected).</summary>
    public static void SelectRow(ListView list, string text)
    {
      foreach (ListViewItem item in list.Items)
        item.Selected = item.Text == text;
      list.FocusedItem = list.Items.Cast<ListViewItem>().FirstOrDefault(item => item.Selected);
    }

    private static void Screenshot(Form form)
    {
      if (ScreenshotFolder == null) return;
      form.Refresh();
      Application.DoEvents();
      using (var bitmap = new Bitmap(form.Width, form.Height))
      {
        using (var graphics = Graphics.FromImage(bitmap))
          graphics.CopyFromScreen(form.Location, Point.Empty, form.Size);
        bitmap.Save(Path.Combine(ScreenshotFolder, form.GetType().Name + ".png"), ImageFormat.Png);
      }
    }
  }
}
