// Stand-in for the IDE platform's icons (JetBrains.UI.Icons.CompiledIcons.CompiledIconsPackAttribute): names an
// icon pack that an assembly carries.
using System;

namespace JetBrains.UI.Icons.CompiledIcons
{
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class CompiledIconsPackAttribute : Attribute
  {
    public string IconPackResourceIdentification { get; set; }
  }
}
