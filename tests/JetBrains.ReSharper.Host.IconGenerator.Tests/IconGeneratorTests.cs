using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.CSharp;
using Xunit;

namespace JetBrains.ReSharper.Host.IconGenerator.Tests
{
  // Runs the generator's Main in this process on deployed folders made from this assembly and small inputs.
  public class IconGeneratorTests : IDisposable
  {
    private const string Tests = "JetBrains.ReSharper.Host.IconGenerator.Tests";
    /// <summary>
    /// CodeBase, unlike Location, points at the build folder even when the test runner
    /// shadow-copies assemblies. That folder holds the catalogue and the stub assembly.
    /// </summary>
    private static readonly string ourBin = Path.GetDirectoryName(new Uri(typeof(IconGeneratorTests).Assembly.CodeBase).LocalPath);
    /// <summary>
    /// This is per instance, and xUnit makes one instance per test, so tests never share a folder.
    /// </summary>
    private readonly string myRoot = Path.Combine(Path.GetTempPath(), "icongen-" + Guid.NewGuid().ToString("N"));
    private string In => Path.Combine(myRoot, "in");
    private string Out => Path.Combine(myRoot, "out");

    public void Dispose()
    {
      if (Directory.Exists(myRoot)) Directory.Delete(myRoot, true);
    }

    /// <summary>
    /// Call this at most once per test, because File.Copy without overwrite throws if the file
    /// already exists. The catalogue is always named Sample.JetMetadata.
    /// </summary>
    private string Deploy(string catalogue, params string[] filesFromBin)
    {
      Directory.CreateDirectory(In);
      foreach (var file in filesFromBin)
        File.Copy(Path.Combine(ourBin, file), Path.Combine(In, file));
      File.WriteAllText(Path.Combine(In, "Sample.JetMetadata"), catalogue);
      return In;
    }

    private static int Run(out string output, params string[] args)
    {
      var writer = new StringWriter();
      TextWriter oldOut = Console.Out, oldError = Console.Error;
      Console.SetOut(writer);
      Console.SetError(writer);
      try
      {
        // The args array is wrapped in an object array so it is passed as the entry point's single
        // string[] parameter. The cast assumes it returns int.
        return (int)Assembly.Load("JetBrains.ReSharper.Host.IconGenerator").EntryPoint.Invoke(null, new object[] { args });
      }
      finally
      {
        // Both streams are restored even when the entry point throws, so a failing run does not
        // keep later output captured.
        Console.SetOut(oldOut);
        Console.SetError(oldError);
        output = writer.ToString();
      }
    }

    [Fact]
    public void WritesIconsAndAccessorsOfListedAssembliesThenSkipsThemAsUpToDate()
    {
      Deploy(File.ReadAllText(Path.Combine(ourBin, "Sample.JetMetadata")), Tests + ".dll", "JetBrains.Platform.Stubs.dll");

      Assert.Equal(0, Run(out var output, In, Out));
      var pack = Path.Combine(Out, Tests, "resharper", "Pack");
      // The single-byte arrays come back exactly, so stored bytes are written unchanged. The Stop
      // icons below, by contrast, are read as real bitmaps of 16 and 32 pixels.
      Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(pack, "Run.png")));
      Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(pack, "Run@2x.png")));
      Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(pack, "Run_dark.png")));
      Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(pack, "Run_Color.png")));
      var sample = Path.Combine(Out, Tests, "resharper", "Sample");
      using (var bitmap = new Bitmap(Path.Combine(sample, "Stop.png"))) Assert.Equal(16, bitmap.Width);
      using (var bitmap = new Bitmap(Path.Combine(sample, "Stop@2x_dark.png"))) Assert.Equal(32, bitmap.Width);
      Assert.True(File.Exists(Path.Combine(sample, "Stop@2x.png")) && File.Exists(Path.Combine(sample, "Stop_dark.png")));
      Assert.Contains("val Run = IconLoader.getIcon(\"/resharper/Pack/Run.png\")", File.ReadAllText(Path.Combine(Out, Tests, "ReSharperPackIcons.kt")));
      Assert.Contains("val Stop = IconLoader.getIcon(\"/resharper/Sample/Stop.png\")", File.ReadAllText(Path.Combine(Out, Tests, "ReSharperSampleIcons.kt")));
      var iml = File.ReadAllText(Path.Combine(Out, "resharper-icons.iml"));
      Assert.Contains("$MODULE_DIR$/" + Tests + "\"", iml);
      // The stub assembly is processed, since the second run reports it up to date, but it gets no
      // entry in the module file.
      Assert.DoesNotContain("JetBrains.Platform.Stubs", iml);

      Assert.Equal(0, Run(out output, In, Out));
      Assert.Contains(Tests + ".dll is up-to-date", output);
      Assert.Contains("JetBrains.Platform.Stubs.dll is up-to-date", output);
    }

    [Fact]
    public void WarnsOfMissingFileAndSkipsNonDotNetImageAndGoesOn()
    {
      Deploy("Missing.dll\tMissing\nNative.dll\tNative\n" + Tests + ".dll\t" + Tests + "\n", Tests + ".dll");
      // This overwrites the catalogued file with four bytes that the generator rejects as a wrong
      // image format. Missing.dll is never created.
      File.WriteAllBytes(Path.Combine(In, "Native.dll"), new byte[] { 0x4D, 0x5A, 0, 0 });

      Assert.Equal(0, Run(out var output, In, Out));
      Assert.Contains("WARN: file " + Path.Combine(In, "Missing.dll"), output);
      Assert.Contains("Skipped " + Path.Combine(In, "Native.dll") + ", because it has wrong image format", output);
      // No .touch marker is written for the skipped file, and processing still goes on to the test
      // assembly.
      Assert.False(File.Exists(Path.Combine(Out, ".Native.touch")));
      Assert.True(File.Exists(Path.Combine(Out, Tests, "resharper", "Pack", "Run.png")));
    }

    [Fact]
    public void DuplicateIconFileNameFailsThatAssembly()
    {
      // "Stop" in the dark theme and the plain "Stop_dark" both give Stop_dark.png; the second is refused,
      // which leaves "Stop_dark" with no plain icon.
      const string packId = "Dup.Pack.Generated.xaml";
      // The class name carries the hex MD5 of the pack id with BitConverter's dashes removed,
      // built from the same id that the attribute below names.
      var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(packId))).Replace("-", "");
      Deploy("Dup.dll\tDup\n");
      var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
        new CompilerParameters(new[] { Path.Combine(ourBin, "JetBrains.Platform.Stubs.dll") }, Path.Combine(In, "Dup.dll")),
        "[assembly: JetBrains.UI.Icons.CompiledIcons.CompiledIconsPack(IconPackResourceIdentification = \"" + packId + "\")]\n" +
        "public static class RenderedIcons_ByPackResourceNameHash_" + hash + " {\n" +
        "  public static byte[] Stop__Gray__x__1x = { 1 }, Stop__GrayDark__x__1x = { 2 }, Stop_dark__Gray__x__1x = { 3 }, Stop_dark__Gray__x__2x = { 4 };\n}");
      // Compilation against the stub assembly must succeed, or the failure checked below would
      // stem from a missing Dup.dll instead.
      Assert.Empty(compiled.Errors);

      Assert.Equal(0, Run(out var output, In, Out));
      Assert.Contains("Trying to generate duplicate icon file: " + Path.Combine(Out, "Dup", "resharper", "Pack", "Stop_dark.png"), output);
      Assert.Contains("No default icon was found for icon (Stop_dark)", output);
      Assert.False(File.Exists(Path.Combine(Out, ".Dup.touch")));
    }

    [Fact]
    public void MissingArgumentsGiveExitCode1()
    {
      // The folder is created so the one-argument call names an existing path. Exit code 1 is
      // expected for both zero and one argument.
      Directory.CreateDirectory(myRoot);
      Assert.Equal(1, Run(out _));
      Assert.Equal(1, Run(out _, myRoot));
    }
  }
}
