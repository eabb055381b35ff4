/*
 * Defines a set of 16-by-16 themed icons as nested classes of one container class. Each icon class
 * is marked with CompiledIconCsAttribute, derives from CompiledIconCsClass and exposes a static
 * IconId built from its own type. Its three Load_ methods each turn a string literal into a
 * TiImage, and GetThemeImages pairs those loaders with the theme names Color, Gray and GrayDark.
 * The Dorsanex icons are parsed from canonical S-expression text, while Refresh and Settings are
 * parsed from TiSvg markup. No string is parsed when GetThemeImages builds its array; each one is
 * converted only when its loader delegate is invoked.
 */
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons;

namespace DORSANEX.Plugin.resources.DorsanexCore.ThemedIcons
{
  /// <summary>
  /// Apart from an empty constructor, the outer class has no members of its own. It only groups the
  /// icon classes, so code outside reaches an icon through its nested name, for example
  /// DorsanexCoreThemedIcons.Refresh.Id.
  /// </summary>
  public sealed class DorsanexCoreThemedIcons
  {
    /// <summary>
    /// Constructing the container creates no icon instance and parses no image data.
    /// </summary>
    public DorsanexCoreThemedIcons()
    {
    }

    /// <summary>
    /// In DorsanexFails the Color and Gray strings are identical, and GrayDark differs only in the
    /// first path's fill atom. The second path's fill and all segment data are the same in all
    /// three strings, so a shape change has to be copied into each loader.
    /// </summary>
    [CompiledIconCsAttribute]
    public sealed class DorsanexFails : CompiledIconCsClass
    {
      /// <summary>
      /// This method keeps no cached copy of its result. Every call converts the literal again and
      /// returns the TiImage that the converter produces.
      /// </summary>
      public TiImage Load_Color()
      {
        // Canonical S-expressions write each atom as its length, a colon, then that many
        // characters. "7:TiImage" is the 7-character word TiImage, "5:16,16" is a 5-character size
        // atom, and "9:#FFC75450" is a 9-character fill. "1.7763568394002505E-15" has 22
        // characters, which is why it appears as "22:". Any edit to an atom must keep its prefix
        // equal to its new length, or the string no longer parses as written.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFC75450))(8:Segments(1:F1:82:131:11:1)(1:L0:0:)(1:L2:1622:1.7763568394002505E-15)))(4:Path(4:Fill(5:Solid9:#FFFFFFFF))(8:Segments(1:F1:61:41:11:1)(1:L2:101:4)(1:L2:101:6)(1:L1:61:6))))(8:ClipMask)))");
      }
      /// <summary>
      /// The Gray loader is kept as a separate method even though its content matches Color,
      /// because GetThemeImages binds each theme name to its own loader.
      /// </summary>
      public TiImage Load_Gray()
      {
        // This is character for character the Color literal, so the Color and Gray themes produce
        // the same image for this icon.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFC75450))(8:Segments(1:F1:82:131:11:1)(1:L0:0:)(1:L2:1622:1.7763568394002505E-15)))(4:Path(4:Fill(5:Solid9:#FFFFFFFF))(8:Segments(1:F1:61:41:11:1)(1:L2:101:4)(1:L2:101:6)(1:L1:61:6))))(8:ClipMask)))");
      }
      /// <summary>
      /// This is the loader for the GrayDark entry in GetThemeImages.
      /// </summary>
      public TiImage Load_GrayDark()
      {
        // Only the first fill changes here, from #FFC75450 to #FFDB5860. Both values are 9
        // characters long, so the "9:" prefix in front of them stays valid.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFDB5860))(8:Segments(1:F1:82:131:11:1)(1:L0:0:)(1:L2:1622:1.7763568394002505E-15)))(4:Path(4:Fill(5:Solid9:#FFFFFFFF))(8:Segments(1:F1:61:41:11:1)(1:L2:101:4)(1:L2:101:6)(1:L1:61:6))))(8:ClipMask)))");
      }
      /// <summary>
      /// This static field is built from typeof(DorsanexFails), so the id belongs to this nested
      /// type and is available without creating an instance of the icon class.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexFails));
      /// <summary>
      /// This overrides the CompiledIconCsClass member and returns a new array on every call.
      /// Load_Color and the other loaders are converted from method groups into delegates bound to
      /// this instance, so no string is parsed while the array is built.
      /// </summary>
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // The entries are ordered Color, Gray, GrayDark. Each one pairs a theme-name literal with
        // the loader that serves it, and the same three literals in the same order appear in every
        // icon class in this file.
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      /// <summary>
      /// The class has no fields, so the output of its loaders depends only on their literals and
      /// not on how the instance was built.
      /// </summary>
      public DorsanexFails()
      {
      }
    }
    /// <summary>
    /// Unlike DorsanexFails and DorsanexSuccess, DorsanexOff has a single Path element. That means
    /// each of its strings contains exactly one Fill atom to edit when the colour changes.
    /// </summary>
    [CompiledIconCsAttribute]
    public sealed class DorsanexOff : CompiledIconCsClass
    {
      /// <summary>
      /// In the DorsanexOff strings, Color and Gray are identical. Only GrayDark swaps the fill value,
      /// while the segment data stays the same in all three.
      /// </summary>
      public TiImage Load_Color()
      {
        // The single fill here is #FF6E6E6E, a 9-character atom. A replacement colour keeps the
        // "9:" prefix only if it also has the leading '#' and eight hex digits.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FF6E6E6E))(8:Segments(1:F2:161:20:1:1)(1:L1:82:15)(1:L14:1.77635684E-151:2)(1:L2:161:2)(1:F2:161:20:0:)(1:F1:41:40:1:1)(1:L1:82:11)(1:L2:121:4)(1:L1:41:4)(1:F1:41:40:0:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FF6E6E6E))(8:Segments(1:F2:161:20:1:1)(1:L1:82:15)(1:L14:1.77635684E-151:2)(1:L2:161:2)(1:F2:161:20:0:)(1:F1:41:40:1:1)(1:L1:82:11)(1:L2:121:4)(1:L1:41:4)(1:F1:41:40:0:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        // GrayDark uses #FFAFB1B3. Its segment list is copied unchanged from the Color string, so
        // any change to the shape must be repeated in all three loaders.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFAFB1B3))(8:Segments(1:F2:161:20:1:1)(1:L1:82:15)(1:L14:1.77635684E-151:2)(1:L2:161:2)(1:F2:161:20:0:)(1:F1:41:40:1:1)(1:L1:82:11)(1:L2:121:4)(1:L1:41:4)(1:F1:41:40:0:))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id wraps typeof(DorsanexOff), which gives this icon an identity separate from
      /// DorsanexFails and DorsanexSuccess even though all three share the same layout.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexOff));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // The same three theme names and loader pairing are used as in DorsanexFails. Only the
        // delegates' target class differs.
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexOff()
      {
      }
    }
    /// <summary>
    /// DorsanexProgress1 through DorsanexProgress6 are separate icons, each with its own Id. Any code that
    /// cycles through them as an animation depends on the numeric suffixes. Adding or removing a
    /// frame means updating that code as well as adding or removing a class here.
    /// </summary>
    [CompiledIconCsAttribute]
    public sealed class DorsanexProgress1 : CompiledIconCsClass
    {
      /// <summary>
      /// In every DorsanexProgress class, all three loaders return one identical string, so each
      /// frame looks the same under the Color, Gray and GrayDark themes.
      /// </summary>
      public TiImage Load_Color()
      {
        // Two Path elements are drawn here: the first filled with #FFF4AF3D and the second with
        // #FFF9D79E. Frames 2 to 4 keep this fill order, while frames 5 and 6 swap it.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F5:2.61514:-8.8817842E-161:11:1)(1:L5:6.3071:6)(1:L5:3.6921:6)(1:L14:6.66133815E-1515:-2.66453526E-15)(1:L5:2.61514:-8.8817842E-16)(1:F5:2.61514:-8.8817842E-161:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F5:6.3071:61:11:1)(1:L5:9.3086:10.874)(1:L1:82:13)(1:L5:3.6921:6)(1:L5:6.3071:6)(1:F5:6.3071:61:10:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        // This literal is identical to the Color string. Any edit to the frame must therefore be
        // made three times inside this class.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F5:2.61514:-8.8817842E-161:11:1)(1:L5:6.3071:6)(1:L5:3.6921:6)(1:L14:6.66133815E-1515:-2.66453526E-15)(1:L5:2.61514:-8.8817842E-16)(1:F5:2.61514:-8.8817842E-161:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F5:6.3071:61:11:1)(1:L5:9.3086:10.874)(1:L1:82:13)(1:L5:3.6921:6)(1:L5:6.3071:6)(1:F5:6.3071:61:10:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        // GrayDark also repeats the Color string unchanged. Unlike DorsanexFails or DorsanexOff,
        // no fill differs for the dark theme.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F5:2.61514:-8.8817842E-161:11:1)(1:L5:6.3071:6)(1:L5:3.6921:6)(1:L14:6.66133815E-1515:-2.66453526E-15)(1:L5:2.61514:-8.8817842E-16)(1:F5:2.61514:-8.8817842E-161:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F5:6.3071:61:11:1)(1:L5:9.3086:10.874)(1:L1:82:13)(1:L5:3.6921:6)(1:L5:6.3071:6)(1:F5:6.3071:61:10:))))(8:ClipMask)))");
      }
      /// <summary>
      /// Each progress frame gets its own id from its own type, so the six frames are six separate
      /// icons as far as IconId is concerned.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexProgress1));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // The pairing of names with loaders is the same as in every other class here. Because all
        // three loaders return the same image, the theme name does not change the result for this
        // frame.
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexProgress1()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class DorsanexProgress2 : CompiledIconCsClass
    {
      /// <summary>
      /// Frame two follows the same rule: the three loaders share one literal, and the two paths
      /// use #FFF4AF3D and then #FFF9D79E. Atoms holding small values such as "-4.86277685E-14"
      /// need prefixes that count every character, including the sign and the exponent.
      /// </summary>
      public TiImage Load_Color()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F4:7.9715:-4.86277685E-141:11:1)(1:L4:7.941:2)(1:L1:45:2.001)(1:L5:4.0325:2.057)(1:L5:3.9855:2.001)(1:L14:5.99520433E-1515:-4.86277685E-14)(1:L4:7.9715:-4.86277685E-14)(1:F4:7.9715:-4.86277685E-141:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F14:3.10862447E-145:0.0011:11:1)(1:L1:45:2.001)(1:L5:6.2861:6)(1:L5:3.6921:6)(1:L14:3.10862447E-145:0.001)(1:F14:3.10862447E-145:0.0011:10:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        // This is a copy of the Color literal for this frame.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F4:7.9715:-4.86277685E-141:11:1)(1:L4:7.941:2)(1:L1:45:2.001)(1:L5:4.0325:2.057)(1:L5:3.9855:2.001)(1:L14:5.99520433E-1515:-4.86277685E-14)(1:L4:7.9715:-4.86277685E-14)(1:F4:7.9715:-4.86277685E-141:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F14:3.10862447E-145:0.0011:11:1)(1:L1:45:2.001)(1:L5:6.2861:6)(1:L5:3.6921:6)(1:L14:3.10862447E-145:0.001)(1:F14:3.10862447E-145:0.0011:10:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        // This is a copy of the Color literal for this frame. The dark theme gets no separate
        // colours.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F4:7.9715:-4.86277685E-141:11:1)(1:L4:7.941:2)(1:L1:45:2.001)(1:L5:4.0325:2.057)(1:L5:3.9855:2.001)(1:L14:5.99520433E-1515:-4.86277685E-14)(1:L4:7.9715:-4.86277685E-14)(1:F4:7.9715:-4.86277685E-141:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F14:3.10862447E-145:0.0011:11:1)(1:L1:45:2.001)(1:L5:6.2861:6)(1:L5:3.6921:6)(1:L14:3.10862447E-145:0.001)(1:F14:3.10862447E-145:0.0011:10:))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id is built from DorsanexProgress2.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexProgress2));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexProgress2()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class DorsanexProgress3 : CompiledIconCsClass
    {
      /// <summary>
      /// Frame three again has two paths in the same fill order as frames one and two, and its
      /// three loaders return identical strings.
      /// </summary>
      public TiImage Load_Color()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F2:165:0.0011:11:1)(1:L6:14.7695:2.001)(1:L1:81:2)(1:L1:815:-1.13242749E-14)(1:L2:165:0.001)(1:F2:165:0.0011:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F1:815:-1.13242749E-141:11:1)(1:L1:81:2)(1:L5:1.2315:2.001)(1:L14:2.66453526E-155:0.001)(1:L1:815:-1.13242749E-14)(1:F1:815:-1.13242749E-141:10:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F2:165:0.0011:11:1)(1:L6:14.7695:2.001)(1:L1:81:2)(1:L1:815:-1.13242749E-14)(1:L2:165:0.001)(1:F2:165:0.0011:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F1:815:-1.13242749E-141:11:1)(1:L1:81:2)(1:L5:1.2315:2.001)(1:L14:2.66453526E-155:0.001)(1:L1:815:-1.13242749E-14)(1:F1:815:-1.13242749E-141:10:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F2:165:0.0011:11:1)(1:L6:14.7695:2.001)(1:L1:81:2)(1:L1:815:-1.13242749E-14)(1:L2:165:0.001)(1:F2:165:0.0011:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F1:815:-1.13242749E-141:11:1)(1:L1:81:2)(1:L5:1.2315:2.001)(1:L14:2.66453526E-155:0.001)(1:L1:815:-1.13242749E-14)(1:F1:815:-1.13242749E-141:10:))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id is built from DorsanexProgress3.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexProgress3));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexProgress3()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class DorsanexProgress4 : CompiledIconCsClass
    {
      /// <summary>
      /// Frame four is the last frame whose first path uses #FFF4AF3D. Its Gray and GrayDark
      /// loaders repeat this literal exactly.
      /// </summary>
      public TiImage Load_Color()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F6:12.3071:81:11:1)(1:L5:9.7141:8)(1:L2:121:4)(1:L1:85:3.999)(1:L1:81:2)(1:L2:161:2)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F2:161:21:11:1)(1:L2:121:4)(1:L1:85:3.999)(1:L1:81:2)(1:L2:161:2)(1:F2:161:21:10:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F6:12.3071:81:11:1)(1:L5:9.7141:8)(1:L2:121:4)(1:L1:85:3.999)(1:L1:81:2)(1:L2:161:2)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F2:161:21:11:1)(1:L2:121:4)(1:L1:85:3.999)(1:L1:81:2)(1:L2:161:2)(1:F2:161:21:10:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F6:12.3071:81:11:1)(1:L5:9.7141:8)(1:L2:121:4)(1:L1:85:3.999)(1:L1:81:2)(1:L2:161:2)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)))(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F2:161:21:11:1)(1:L2:121:4)(1:L1:85:3.999)(1:L1:81:2)(1:L2:161:2)(1:F2:161:21:10:))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id is built from DorsanexProgress4.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexProgress4));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexProgress4()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class DorsanexProgress5 : CompiledIconCsClass
    {
      /// <summary>
      /// In frame five the fills are reversed: the first path uses #FFF9D79E and the second uses
      /// #FFF4AF3D. The three loaders still return one identical string.
      /// </summary>
      public TiImage Load_Color()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F2:161:21:11:1)(1:L6:12.3071:8)(1:L5:9.6921:8)(1:L6:13.3841:2)(1:L2:161:2)(1:F2:161:21:10:)))(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F6:12.3071:81:11:1)(1:L1:82:15)(1:L5:6.6926:12.875)(1:L5:9.6921:8)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)(1:F2:161:21:11:1)(1:L6:15.9995:2.002)(1:L2:161:2)(1:L2:161:2)(1:F2:161:21:10:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F2:161:21:11:1)(1:L6:12.3071:8)(1:L5:9.6921:8)(1:L6:13.3841:2)(1:L2:161:2)(1:F2:161:21:10:)))(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F6:12.3071:81:11:1)(1:L1:82:15)(1:L5:6.6926:12.875)(1:L5:9.6921:8)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)(1:F2:161:21:11:1)(1:L6:15.9995:2.002)(1:L2:161:2)(1:L2:161:2)(1:F2:161:21:10:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F2:161:21:11:1)(1:L6:12.3071:8)(1:L5:9.6921:8)(1:L6:13.3841:2)(1:L2:161:2)(1:F2:161:21:10:)))(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F6:12.3071:81:11:1)(1:L1:82:15)(1:L5:6.6926:12.875)(1:L5:9.6921:8)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)(1:F2:161:21:11:1)(1:L6:15.9995:2.002)(1:L2:161:2)(1:L2:161:2)(1:F2:161:21:10:))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id is built from DorsanexProgress5.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexProgress5));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexProgress5()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class DorsanexProgress6 : CompiledIconCsClass
    {
      /// <summary>
      /// Frame six keeps frame five's fill order, #FFF9D79E first and #FFF4AF3D second. It is
      /// identical across all three themes.
      /// </summary>
      public TiImage Load_Color()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F6:12.3071:81:11:1)(1:L1:82:15)(1:L1:82:11)(1:L5:9.7141:8)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)))(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F5:6.2861:81:11:1)(1:L1:82:11)(1:L1:82:15)(1:L5:3.6931:8)(1:L5:6.2861:8)(1:F5:6.2861:81:10:))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F6:12.3071:81:11:1)(1:L1:82:15)(1:L1:82:11)(1:L5:9.7141:8)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)))(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F5:6.2861:81:11:1)(1:L1:82:11)(1:L1:82:15)(1:L5:3.6931:8)(1:L5:6.2861:8)(1:F5:6.2861:81:10:))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FFF9D79E))(8:Segments(1:F6:12.3071:81:11:1)(1:L1:82:15)(1:L1:82:11)(1:L5:9.7141:8)(1:L6:12.3071:8)(1:F6:12.3071:81:10:)))(4:Path(4:Fill(5:Solid9:#FFF4AF3D))(8:Segments(1:F5:6.2861:81:11:1)(1:L1:82:11)(1:L1:82:15)(1:L5:3.6931:8)(1:L5:6.2861:8)(1:F5:6.2861:81:10:))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id is built from DorsanexProgress6.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexProgress6));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexProgress6()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class DorsanexSuccess : CompiledIconCsClass
    {
      /// <summary>
      /// DorsanexSuccess reuses the same first-path segments as DorsanexFails and differs in the first fill
      /// and in the second path's segments. An edit to the shared outer shape has to be made in
      /// both classes.
      /// </summary>
      public TiImage Load_Color()
      {
        // The first path's fill here is #FF499C54. The second path is filled with #FFFFFFFF, the
        // same as in DorsanexFails.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FF499C54))(8:Segments(1:F1:82:131:11:1)(1:L0:0:)(1:L2:1622:1.7763568394002505E-15)))(4:Path(4:Fill(5:Solid9:#FFFFFFFF))(8:Segments(1:F5:7.0381:81:11:1)(1:L1:51:4)(1:L5:7.0381:4)(1:L1:81:6)(1:L6:10.0495:1.993)(1:L6:11.9835:1.993)(1:L1:91:8))))(8:ClipMask)))");
      }
      public TiImage Load_Gray()
      {
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FF499C54))(8:Segments(1:F1:82:131:11:1)(1:L0:0:)(1:L2:1622:1.7763568394002505E-15)))(4:Path(4:Fill(5:Solid9:#FFFFFFFF))(8:Segments(1:F5:7.0381:81:11:1)(1:L1:51:4)(1:L5:7.0381:4)(1:L1:81:6)(1:L6:10.0495:1.993)(1:L6:11.9835:1.993)(1:L1:91:8))))(8:ClipMask)))");
      }
      public TiImage Load_GrayDark()
      {
        // As with DorsanexFails, only the GrayDark loader changes the first fill. The Gray loader
        // repeats the Color string exactly.
        return TiImageConverter.FromCanonicalSExpressionAsciiString("(7:TiImage2:v1(6:Vector(4:Size5:16,16)(7:Drawing(4:Path(4:Fill(5:Solid9:#FF59A869))(8:Segments(1:F1:82:131:11:1)(1:L0:0:)(1:L2:1622:1.7763568394002505E-15)))(4:Path(4:Fill(5:Solid9:#FFFFFFFF))(8:Segments(1:F5:7.0381:81:11:1)(1:L1:51:4)(1:L5:7.0381:4)(1:L1:81:6)(1:L6:10.0495:1.993)(1:L6:11.9835:1.993)(1:L1:91:8))))(8:ClipMask)))");
      }
      /// <summary>
      /// The id is built from DorsanexSuccess, separate from the id of DorsanexFails even though
      /// the two classes share their first-path segments.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(DorsanexSuccess));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // Entries are ordered Color, Gray, GrayDark; Color and Gray point at loaders that return
        // the same string.
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public DorsanexSuccess()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class Refresh : CompiledIconCsClass
    {
      /// <summary>
      /// Refresh and Settings are parsed with FromTiSvg instead of the S-expression converter.
      /// Their strings therefore follow SVG rules, and no atom has a length prefix that must be
      /// kept in step.
      /// </summary>
      public TiImage Load_Color()
      {
        // The width and height are 16, and the viewBox of 0,0,16,16 maps path coordinates
        // one-to-one onto the icon. The first path covers the whole square with opacity='0', so it
        // paints nothing visible. The second path carries the visible shape with one fill,
        // #AFB1B3. Attribute values use single quotes, so the markup sits inside the C# string
        // literal without escaping.
        return TiImageConverter.FromTiSvg("<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><g><path d='M0,0L16,0L16,16L0,16Z' fill='#FFFFFF' opacity='0'/><path d='M12.365,12.12C11.317592643190938,13.231749776501854,9.8841911765803232,13.902634715313756,8.3595362174763235,13.994705298722611C6.8348812583723237,14.086775882131466,5.331163995667711,13.593257129245364,4.15758360669729,12.615627952474487C2.98400321772687,11.637998775703609,2.2269171949276241,10.248197667743147,2.042,8.7319999999999975L3.9,8.893C4.1191191329261132,9.8995257781524533,4.7010541528640664,10.791088931050913,5.5342587225669977,11.396793051497394C6.367463292269929,12.002497171943874,7.3950670296836911,12.280999922181099,8.4200970269707174,12.17891740084934C9.4451270242577454,12.07683487951758,10.397619853848912,11.601134729618675,11.095,10.843000000000002L9.01,8.767L14.01,8.767L14.01,13.767L12.364,12.12ZM12.365,12.12M3.638,3.882C4.67734382306648,2.7829244789801195,6.0948271487948613,2.1165508518366254,7.6042561841945195,2.0174217917985784C9.1136852195941778,1.9182927317605314,10.606143848098391,2.3935611105463397,11.780300556298549,3.3472689316530655C12.954457264498707,4.3009767527597917,13.725588235707351,5.6643071657240087,13.938,7.162L12.08,7C11.837778649375464,6.011740115967072,11.244490693523551,5.1444032433904621,10.41124638643541,4.5604231874019412C9.5780020793472715,3.9764431314134208,8.560281143040994,3.71470290734804,7.5486811290254954,3.824220909206141C6.537081115009995,3.9337389110642418,5.5989571640208915,4.4072231258703045,4.9099999999999993,5.1560000000000006L6.993,7.239L1.9930000000000003,7.239L1.9930000000000003,2.239L3.638,3.883ZM3.638,3.882' fill='#AFB1B3'/></g></svg>");
      }
      public TiImage Load_Gray()
      {
        // This is the Color markup repeated exactly, with the same #AFB1B3 fill.
        return TiImageConverter.FromTiSvg("<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><g><path d='M0,0L16,0L16,16L0,16Z' fill='#FFFFFF' opacity='0'/><path d='M12.365,12.12C11.317592643190938,13.231749776501854,9.8841911765803232,13.902634715313756,8.3595362174763235,13.994705298722611C6.8348812583723237,14.086775882131466,5.331163995667711,13.593257129245364,4.15758360669729,12.615627952474487C2.98400321772687,11.637998775703609,2.2269171949276241,10.248197667743147,2.042,8.7319999999999975L3.9,8.893C4.1191191329261132,9.8995257781524533,4.7010541528640664,10.791088931050913,5.5342587225669977,11.396793051497394C6.367463292269929,12.002497171943874,7.3950670296836911,12.280999922181099,8.4200970269707174,12.17891740084934C9.4451270242577454,12.07683487951758,10.397619853848912,11.601134729618675,11.095,10.843000000000002L9.01,8.767L14.01,8.767L14.01,13.767L12.364,12.12ZM12.365,12.12M3.638,3.882C4.67734382306648,2.7829244789801195,6.0948271487948613,2.1165508518366254,7.6042561841945195,2.0174217917985784C9.1136852195941778,1.9182927317605314,10.606143848098391,2.3935611105463397,11.780300556298549,3.3472689316530655C12.954457264498707,4.3009767527597917,13.725588235707351,5.6643071657240087,13.938,7.162L12.08,7C11.837778649375464,6.011740115967072,11.244490693523551,5.1444032433904621,10.41124638643541,4.5604231874019412C9.5780020793472715,3.9764431314134208,8.560281143040994,3.71470290734804,7.5486811290254954,3.824220909206141C6.537081115009995,3.9337389110642418,5.5989571640208915,4.4072231258703045,4.9099999999999993,5.1560000000000006L6.993,7.239L1.9930000000000003,7.239L1.9930000000000003,2.239L3.638,3.883ZM3.638,3.882' fill='#AFB1B3'/></g></svg>");
      }
      public TiImage Load_GrayDark()
      {
        // Only the visible path's fill changes here, to #6E6E6E. SVG colours here have six hex
        // digits after '#', unlike the eight digits in the S-expression icons.
        return TiImageConverter.FromTiSvg("<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><g><path d='M0,0L16,0L16,16L0,16Z' fill='#FFFFFF' opacity='0'/><path d='M12.365,12.12C11.317592643190938,13.231749776501854,9.8841911765803232,13.902634715313756,8.3595362174763235,13.994705298722611C6.8348812583723237,14.086775882131466,5.331163995667711,13.593257129245364,4.15758360669729,12.615627952474487C2.98400321772687,11.637998775703609,2.2269171949276241,10.248197667743147,2.042,8.7319999999999975L3.9,8.893C4.1191191329261132,9.8995257781524533,4.7010541528640664,10.791088931050913,5.5342587225669977,11.396793051497394C6.367463292269929,12.002497171943874,7.3950670296836911,12.280999922181099,8.4200970269707174,12.17891740084934C9.4451270242577454,12.07683487951758,10.397619853848912,11.601134729618675,11.095,10.843000000000002L9.01,8.767L14.01,8.767L14.01,13.767L12.364,12.12ZM12.365,12.12M3.638,3.882C4.67734382306648,2.7829244789801195,6.0948271487948613,2.1165508518366254,7.6042561841945195,2.0174217917985784C9.1136852195941778,1.9182927317605314,10.606143848098391,2.3935611105463397,11.780300556298549,3.3472689316530655C12.954457264498707,4.3009767527597917,13.725588235707351,5.6643071657240087,13.938,7.162L12.08,7C11.837778649375464,6.011740115967072,11.244490693523551,5.1444032433904621,10.41124638643541,4.5604231874019412C9.5780020793472715,3.9764431314134208,8.560281143040994,3.71470290734804,7.5486811290254954,3.824220909206141C6.537081115009995,3.9337389110642418,5.5989571640208915,4.4072231258703045,4.9099999999999993,5.1560000000000006L6.993,7.239L1.9930000000000003,7.239L1.9930000000000003,2.239L3.638,3.883ZM3.638,3.882' fill='#6E6E6E'/></g></svg>");
      }
      /// <summary>
      /// The id is built from the Refresh nested type.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(Refresh));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // The theme names and loader pairing are the same as in the S-expression icons, so callers
        // need not know which text format a given icon uses.
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      public Refresh()
      {
      }
    }
    [CompiledIconCsAttribute]
    public sealed class Settings : CompiledIconCsClass
    {
      /// <summary>
      /// Settings uses the same SVG frame as Refresh: a 16-by-16 viewBox, a fully transparent
      /// square path and then one visible path.
      /// </summary>
      public TiImage Load_Color()
      {
        // The visible path is filled with #AFB1B3. Path data is plain SVG commands, so the
        // coordinates can be edited without adjusting any counts.
        return TiImageConverter.FromTiSvg("<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><g><path d='M0,0L16,0L16,16L0,16Z' fill='#FFFFFF' opacity='0'/><path d='M7.235,6.361C6.8799803696917827,5.3795747388661077,6.9227926689232984,4.2971529836720892,7.3542173021275055,3.3468334232291141C7.7856419353317126,2.3965138627861386,8.5723149480756486,1.6517888664934368,9.5448269147691267,1.2730343870032295C10.517338881462605,0.89427990751302211,11.600481196835945,0.910786685831769,12.560999999999998,1.3189999999999995L9.654,4.225L11.775,6.346L14.681,3.44C15.089414515583497,4.4004454436119627,15.106139048899607,5.4835968917273936,14.727571912135856,6.4561938224529527C14.349004775372105,7.4287907531785109,13.604422856252295,8.2156163598341809,12.654174522817131,8.6472249458215C11.703926189381967,9.0788335318088222,10.621499896032265,9.1218461931357524,9.6399999999999988,8.7670000000000012L3.708,14.7L1.3080000000000003,12.299999999999999L7.235,6.362ZM7.235,6.361' fill='#AFB1B3'/></g></svg>");
      }
      public TiImage Load_Gray()
      {
        // This is identical to the Color markup.
        return TiImageConverter.FromTiSvg("<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><g><path d='M0,0L16,0L16,16L0,16Z' fill='#FFFFFF' opacity='0'/><path d='M7.235,6.361C6.8799803696917827,5.3795747388661077,6.9227926689232984,4.2971529836720892,7.3542173021275055,3.3468334232291141C7.7856419353317126,2.3965138627861386,8.5723149480756486,1.6517888664934368,9.5448269147691267,1.2730343870032295C10.517338881462605,0.89427990751302211,11.600481196835945,0.910786685831769,12.560999999999998,1.3189999999999995L9.654,4.225L11.775,6.346L14.681,3.44C15.089414515583497,4.4004454436119627,15.106139048899607,5.4835968917273936,14.727571912135856,6.4561938224529527C14.349004775372105,7.4287907531785109,13.604422856252295,8.2156163598341809,12.654174522817131,8.6472249458215C11.703926189381967,9.0788335318088222,10.621499896032265,9.1218461931357524,9.6399999999999988,8.7670000000000012L3.708,14.7L1.3080000000000003,12.299999999999999L7.235,6.362ZM7.235,6.361' fill='#AFB1B3'/></g></svg>");
      }
      public TiImage Load_GrayDark()
      {
        // As in Refresh, GrayDark differs from Color only in the fill attribute, which is #6E6E6E
        // here. The path data stays the same.
        return TiImageConverter.FromTiSvg("<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><g><path d='M0,0L16,0L16,16L0,16Z' fill='#FFFFFF' opacity='0'/><path d='M7.235,6.361C6.8799803696917827,5.3795747388661077,6.9227926689232984,4.2971529836720892,7.3542173021275055,3.3468334232291141C7.7856419353317126,2.3965138627861386,8.5723149480756486,1.6517888664934368,9.5448269147691267,1.2730343870032295C10.517338881462605,0.89427990751302211,11.600481196835945,0.910786685831769,12.560999999999998,1.3189999999999995L9.654,4.225L11.775,6.346L14.681,3.44C15.089414515583497,4.4004454436119627,15.106139048899607,5.4835968917273936,14.727571912135856,6.4561938224529527C14.349004775372105,7.4287907531785109,13.604422856252295,8.2156163598341809,12.654174522817131,8.6472249458215C11.703926189381967,9.0788335318088222,10.621499896032265,9.1218461931357524,9.6399999999999988,8.7670000000000012L3.708,14.7L1.3080000000000003,12.299999999999999L7.235,6.362ZM7.235,6.361' fill='#6E6E6E'/></g></svg>");
      }
      /// <summary>
      /// The id is built from the Settings nested type.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof(Settings));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // This returns the same three-entry array as every other icon class, bound to this
        // instance's loaders.
        return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Color", Load_Color), new ThemedIconThemeImage("Gray", Load_Gray), new ThemedIconThemeImage("GrayDark", Load_GrayDark)};
      }
      /// <summary>
      /// The class has no fields, so there is nothing to set up before GetThemeImages or a loader
      /// is called.
      /// </summary>
      public Settings()
      {
      }
    }
  }
}
