/*
 * Declares the icon identifiers for the profiler's views and its call tree as empty nested
 * classes, grouped in two containers. Each nested class derives from CompiledIconCsClass and gets
 * a static Id built from its own type, so other code refers to an icon as, for example,
 * DotTraceCoreThemedIcons.Checked.Id. The last namespace adds UIResources, a set of constant
 * strings for the views' tooltips and status messages. Nothing here holds state beyond those
 * static fields, and no call order is needed.
 */
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons;

namespace JetBrains.DotTrace.DataStructures.resources.DotTraceCore.ThemedIcons
{
  /// <summary>The profiler's icons, one nested class an icon; they carry no images here.</summary>
  public sealed class DotTraceCoreThemedIcons
  {
    /// <summary>
    /// Every nested class follows one pattern: the type itself is the icon key, and the class adds
    /// no members beyond Id and GetThemeImages.
    /// </summary>
    public sealed class Checked : CompiledIconCsClass
    {
      /// <summary>
      /// Set once when the type is first used, from typeof(Checked), so the identity of the icon
      /// follows the nested type. Renaming or moving the class changes the key that lookups built
      /// from this Id see.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(Checked));
      /// <summary>
      /// Builds a new zero-length array on each call instead of sharing one, so a caller that
      /// writes into the result affects nothing else.
      /// </summary>
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class ClearFilters : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(ClearFilters));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Linked : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Linked));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class NoSystemCode : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(NoSystemCode));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class BackTraces : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(BackTraces));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class ProfilingNotAvailable : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(ProfilingNotAvailable));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Sampling : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Sampling));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Tracing : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Tracing));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Timeline : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Timeline));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }
  }
}

namespace JetBrains.DotTrace.DataStructures.resources.CallTree.ThemedIcons
{
  /// <summary>The call tree's icons, one nested class an icon; they carry no images here.</summary>
  public sealed class CallTreeThemedIcons
  {
    /// <summary>
    /// Same pattern as the core icons: type-keyed Id and an empty theme image array.
    /// </summary>
    public sealed class RecursionFoldable : CompiledIconCsClass
    {
      /// <summary>
      /// Keyed by typeof(RecursionFoldable); other code needs this field, not a new
      /// CompiledIconCsId, to match the same icon.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(RecursionFoldable));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class RecursionFolded : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(RecursionFolded));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class SystemFoldingFold : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(SystemFoldingFold));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class SystemFoldingUnfold : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(SystemFoldingUnfold));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }
  }
}

namespace JetBrains.DotTrace.DataStructures.resources
{
  /// <summary>The texts of the profiler's views.</summary>
  public static class UIResources
  {
    /// <summary>
    /// Const fields are copied into the assemblies that use them when those are compiled, so
    /// changing a text here takes effect only after they are rebuilt.
    /// </summary>
    public const string FollowSelectionButtonTooltip = "Follow the selection in the call tree";
    public const string HideSystemFunctionsButtonTooltip = "Hide system functions";
    public const string ProfilingApiMessage = "The application is controlled through the profiling API";
    public const string ProfilingTestsMessage = "Profiling unit tests";
    public const string WaitingForWeb = "Waiting for the web application to start...";
    /// <summary>
    /// A composite format string with one placeholder: string.Format(WaitingForXRuntime, "X") gives
    /// "Waiting for the X application to start...". Shown without formatting, the braces appear
    /// literally.
    /// </summary>
    public const string WaitingForXRuntime = "Waiting for the {0} application to start...";
  }
}
