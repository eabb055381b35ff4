// Stand-in for the IDE platform's colour tables (JetBrains.Application.UI.Utils.VsSpecialColorTable): the WinForms
// colour table of the IDE's tool strips. Plain: the professional table of the system colours.
using System.Windows.Forms;

namespace JetBrains.Application.UI.Utils
{
  public class VsSpecialColorTable : ProfessionalColorTable
  {
  }
}
