/*
 * Scans a deployed package folder for assemblies listed in its metadata catalogs, pulls icon
 * images out of each one, and writes them as PNG files along with Kotlin icon-holder classes and
 * an IntelliJ module file. Main resolves the assembly list and skips any assembly whose touch file
 * is at least as new as both the assembly and this executable. For the rest it gathers icons from
 * two sources: pre-rendered byte-array fields found through pack attributes, and compiled icon
 * classes rendered at 1x and 2x. WriteIcons turns each icon into a target path and queues its
 * bytes in a dictionary shared by all assemblies. Main then deletes the renamed old folders,
 * writes the queued files in parallel, writes the .iml and stamps the touch files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using JetBrains.Annotations;
using JetBrains.Application.Environment;
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.Icons.Emitters;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.Build.Serialization;
using JetBrains.DataFlow;
using JetBrains.Reflection;
using JetBrains.UI.Icons.CompiledIcons;
using JetBrains.Util;
using JetBrains.Util.Collections;
using JetBrains.Util.Interop;
using JetBrains.Util.Special;
using JetBrains.Util.Storage.StructuredStorage;
using System.Threading.Tasks;
using JetBrains.Application.BuildScript.Application;

namespace JetBrains.ReSharper.Host.IconGenerator
{
  class ReSharperIconGeneratorMain
  {
    /// <summary>
    /// One extracted image: its simple id, the pack folder it is written under, the theme and scale
    /// strings as they came from the source, and the PNG bytes.
    /// </summary>
    class Icon
    {
      public readonly string Id;
      public readonly byte[] Image;
      public readonly string PackId;
      public readonly string Scale;
      public readonly string Theme;

      public Icon(string id, string packId, string theme, string scale, byte[] image)
      {
        Id = id;
        Theme = theme;
        Scale = scale;
        Image = image;
        PackId = packId;
      }
    }

    /// <summary>
    /// Records the file naming chosen for one icon. IntellijId is the file stem, Scale holds the
    /// hidpi suffix and Theme holds the dark suffix. It is used only to check that every id
    /// received a plain default file.
    /// </summary>
    class IntelliJIcon
    {
      public readonly string Id;
      public readonly string IntellijId;
      public readonly string Scale;
      public readonly string Theme;

      public IntelliJIcon(string id, string intellijId, string scale, string theme)
      {
        Id = id;
        Scale = scale;
        Theme = theme;
        IntellijId = intellijId;
      }

      public override string ToString()
      {
        return string.Format("Id: {0}, IntellijId: {1}, Scale: {2}, Theme: {3}", Id, IntellijId, Scale, Theme);
      }
    }

    [NotNull]
    static List<string> GetAssemblyIconPackIdentifiers_Xamlv3([NotNull] Assembly assembly)
    {
      var res = new List<string>();
      foreach (var ca in assembly.CustomAttributes)
      {
        // Matches the attribute by full type name rather than by type identity. Each matching
        // attribute must carry exactly one named argument for the pack identification property, or
        // Single throws. An assembly without such attributes yields an empty list.
        if (ca.AttributeType.FullName == typeof(CompiledIconsPackAttribute).FullName)
        {
          if (ca.NamedArguments == null)
            throw new Exception($"No NamedArguments for CA ctor {ca.AttributeType.FullName} from assembly CA {assembly.FullName}");

          // The member name is taken from an expression, so it stays in step with the attribute's
          // property.
          var fieldName = ReflectionExtensions.GetInstanceMemberName((CompiledIconsPackAttribute c) => c.IconPackResourceIdentification);
          var pksParam = ca.NamedArguments.Single(x => x.MemberName == fieldName);
          var pkName = (string)pksParam.TypedValue.Value;
          res.Add(pkName);
        }
      }
      return res;
    }

    /// <summary>
    /// Lazy iterator over non-abstract exported types derived from CompiledIconCsClass. Types are
    /// grouped by a pack id built from the declaring type's name, and nested-less types go to
    /// "Ungrouped". Each type is created through its parameterless constructor. Every theme image
    /// is rendered at 96 and 192 dpi, so a class with 3 theme images yields 6 icons with scales
    /// "1x" and "2x".
    /// </summary>
    static IEnumerable<Icon> GetIcons_Csv1([NotNull] Assembly asm)
    {
      foreach (var group in from type in asm.GetExportedTypes()
                            where !type.IsAbstract
                            where typeof (CompiledIconCsClass).IsAssignableFrom(type)
                            let packId =
                              type.DeclaringType != null
                                ? ThemedIconsImport.IconPackInput.MakeIconPackIdentifier(type.DeclaringType.Name)
                                : "Ungrouped"
                            group type by packId)
      {
        foreach (var type in group)
        {
          var id = new CompiledIconCsId(type);
          var iconClass = (CompiledIconCsClass)Activator.CreateInstance(type);
          foreach (var image in iconClass.GetThemeImages())
          {
            foreach (var scale in new[] { 1, 2 })
            {
              var dpiResolution = DpiResolution.DeviceIndependent96Dpi * scale;
              byte[] pngBytes;
              using (var bmp = image.LoadImage().ToGdipBitmap(dpiResolution))
                pngBytes = new MemoryStream().With(ms => bmp.Save(ms, ImageFormat.Png)).ToArray();
              yield return new Icon(id.SimpleName.ToRuntimeString(), group.Key, image.ThemeAspectValue,
                $"{scale}x", pngBytes);
            }
          }
        }
      }
    }

    [NotNull]
    static List<Icon> GetIcons_Xamlv3([NotNull] Assembly assembly, [NotNull] string iconPackId)
    {
      var res = new List<Icon>();
      // The generated class is looked up by a name built from the hex MD5 of the UTF-8 pack id.
      // GetType with true throws if that class is absent.
      var renderedIconsClassName = "RenderedIcons_ByPackResourceNameHash_" + ArrayUtil.ToHexString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(iconPackId)));
      var effectivePackType = assembly.GetType(renderedIconsClassName, true);

      var packIdSegments = iconPackId.Split('.');
      // Takes the third segment from the end as the folder. For "A.B.C.D" that is index 1, "B". An
      // id with fewer than three segments throws.
      var packDirectory = packIdSegments[packIdSegments.Length - 3];

      foreach (var field in effectivePackType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
      {
        // A field name must split on "__" into exactly four parts: id, theme, an unused part and
        // scale. Any other shape aborts the whole pack.
        var fieldParts = field.Name.Split(new[] { "__" }, StringSplitOptions.None);
        if (fieldParts.Length != 4)
        {
          throw new Exception($"Invalid rendered icon field name: {field.Name} type: {renderedIconsClassName} assembly: {assembly.FullName}");
        }

        var iconId = fieldParts[0];
        var theme = fieldParts[1];
        var scale = fieldParts[3];

        var bytes = (byte[])field.GetValue(null);
        res.Add(new Icon(iconId, packDirectory, theme, scale, bytes));
      }

      return res;
    }

    /// <summary>
    /// Shortens the three symbol themes to the names used for file naming. Every other theme passes
    /// through unchanged.
    /// </summary>
    static string ConvertSymbolsTheme(string theme)
    {
      switch (theme)
      {
        case "SymbolsVs11Gray":
          return "Gray";
        case "SymbolsVs11GrayDark":
          return "GrayDark";
        case "SymbolsVs11Color":
          return "Color";
      }
      return theme;
    }

    /// <summary>
    /// Default themes get no theme text in the file name and are the ones exposed through the
    /// Kotlin classes.
    /// </summary>
    static bool IsDefaultTheme(string theme)
    {
      return theme == "Gray" || theme == "GrayDark" || theme == "";
    }

    /// <summary>
    /// Files are only queued in filesToWrite here, while pack directories and the Kotlin files are
    /// written to disk at once. The duplicate check below therefore spans every assembly processed
    /// so far.
    /// </summary>
    static void WriteIcons([NotNull] List<Icon> assemblyIcons, FileSystemPath targetDirectory, [NotNull] HashMap<FileSystemPath, byte[]> filesToWrite)
    {
      var iconGroups = new HashMap<string, List<string>>();

      var intellijIcons = new List<IntelliJIcon>();

      foreach (var icon in assemblyIcons)
      {
        try
        {
          var originalPackId = icon.PackId;

          var theme = ConvertSymbolsTheme(icon.Theme);

          var iconId = icon.Id;

          var hidpiSuffix = "";
          string modalitySuffix;
          const string scaleSuffix2 = "@2x";

          // Only "x2" or "2x" add "@2x". Any other scale, such as "1x", leaves the name
          // unsuffixed.
          switch (icon.Scale)
          {
            case "x2":
            case "2x":
              hidpiSuffix = scaleSuffix2;
              break;
          }

          if (IsDefaultTheme(theme))
          {
            modalitySuffix = theme == "GrayDark" ? "_dark" : "";
            var list = iconGroups.GetOrCreateValue(originalPackId, () => new List<string>());
            list.Add(icon.Id);
          }
          else
          {
            iconId = iconId + "_" + theme;
            modalitySuffix = "";
          }

          var intellijIcon = new IntelliJIcon(icon.Id, iconId, hidpiSuffix, modalitySuffix);

          var resharperDirectory = targetDirectory.Combine("resharper");
          var packIdDirectory = resharperDirectory.Combine(originalPackId);
          packIdDirectory.CreateDirectory();

          var pngPath = packIdDirectory.Combine(iconId + hidpiSuffix + modalitySuffix + ".png");
          // A clashing path throws into the catch below. That icon is logged and skipped, and no
          // IntelliJIcon is recorded for it.
          if (filesToWrite.ContainsKey(pngPath))
            throw new Exception("Trying to generate duplicate icon file: " + pngPath);
          filesToWrite[pngPath] = icon.Image;
          intellijIcons.Add(intellijIcon);
        }
        catch (Exception ex)
        {
          // A failure on one icon does not stop the rest.
          Console.Error.WriteLine(ex.RenderException().FullText);
        }
      }

      var intellijIconIds = intellijIcons.Select(it => it.Id);

      // Each id needs an entry whose stem equals the id and has no scale or dark suffix, that is,
      // a 1x default-theme file. Otherwise the exception leaves WriteIcons. Main then logs it and
      // records no touch time, yet this assembly's PNGs stay queued and its Kotlin files are not
      // written.
      foreach (var iconId in intellijIconIds.Distinct())
      {
        var onlyIconsWithCurrentId = intellijIcons.Where(it => it.Id == iconId).ToList();
        var intellijIconsStr = onlyIconsWithCurrentId.Select(it => Environment.NewLine + it.ToString()).Join("");
        if (onlyIconsWithCurrentId.Count(it => it.IntellijId == iconId && it.Scale == "" && it.Theme == "") == 0)
          throw new Exception($"No default icon was found for icon ({iconId}). Available icons for this id: {intellijIconsStr}");
      }

      foreach (var kv in iconGroups.OrderBy(kv => kv.Key))
      {
        var iconGroupName = "ReSharper" + kv.Key + "Icons";
        var sb = new StringBuilder();
        sb.AppendLine("package com.jetbrains.resharper.icons");
        sb.AppendLine();
        sb.AppendLine("import com.intellij.openapi.util.IconLoader");
        sb.AppendLine();
        sb.AppendLine("/**");
        sb.AppendLine(" * NOTE THIS FILE IS AUTO-GENERATED");
        sb.AppendLine(" */");
        sb.AppendLine($"class {iconGroupName} {{");
        sb.AppendLine("    companion object {");
        foreach (var id in kv.Value.Distinct().OrderBy())
        {
          sb.AppendLine($"        val {id} = IconLoader.getIcon(\"/resharper/{kv.Key}/{id}.png\")");
        }

        sb.AppendLine("    }");
        sb.AppendLine("}");
        var contents = Encoding.UTF8.GetBytes(sb.ToString());
        var file = targetDirectory.Combine(iconGroupName + ".kt");
        // Identical content is not rewritten, so the existing file keeps its timestamp.
        if (file.ExistsFile && ArrayUtil.Equals<byte>(file.ReadAllBytes(), contents)) continue;
        file.WriteAllBytes(contents);
      }
    }

    /// <summary>
    /// Lists a source folder for each assembly whose output directory returns any child files, and
    /// leaves the others out. The file is rewritten only when its bytes change.
    /// </summary>
    static void WriteIconsIml(FileSystemPath imlFile, FileSystemPath outputRoot, IList<FileSystemPath> assemblyFiles)
    {
      var sb = new StringBuilder();
      sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
      sb.AppendLine(@"<module type=""JAVA_MODULE"" version=""4"">");
      sb.AppendLine(@"  <component name=""NewModuleRootManager"" inherit-compiler-output=""true"">");
      sb.AppendLine(@"    <exclude-output />");
      sb.AppendLine(@"    <content url=""file://$MODULE_DIR$"">");

      foreach (var iconPackPath in assemblyFiles)
      {
        var files = outputRoot.Combine(iconPackPath.NameWithoutExtension).GetChildFiles();
        if (files.IsEmpty()) continue;

        sb.AppendLine(@"      <sourceFolder url=""file://$MODULE_DIR$/" + iconPackPath.NameWithoutExtension + @""" isTestSource=""false"" />");
      }

      sb.AppendLine("    </content>");
      sb.AppendLine(@"    <orderEntry type=""inheritedJdk"" />");
      sb.AppendLine(@"    <orderEntry type=""sourceFolder"" forTests=""false"" />");
      sb.AppendLine(@"    <orderEntry type=""module"" module-name=""util"" />");
      sb.AppendLine(@"    <orderEntry type=""library"" name=""KotlinJavaRuntime"" level=""project"" />");
      sb.AppendLine(@"  </component>");
      sb.AppendLine(@"</module>");

      var contents = Encoding.UTF8.GetBytes(sb.ToString());
      if (imlFile.ExistsFile && ArrayUtil.Equals<byte>(imlFile.ReadAllBytes(), contents)) return;
      imlFile.WriteAllBytes(contents);
    }

    /// <summary>
    /// args[0] is the package input folder and args[1] the output root. A missing argument throws
    /// and ends in exit code 1.
    /// </summary>
    static int Main(string[] args)
    {
      ExceptionRenderer.ForceRenderSensitiveData = true;
      Stopwatch stopwatch;
      try
      {
        stopwatch = new Stopwatch();
        stopwatch.Start();
        // These three collections gather work across all assemblies and are acted on only after
        // the loop.
        var filesToWrite = new HashMap<FileSystemPath, byte[]>();
        var touchFileTimestamps = new HashMap<FileSystemPath, DateTime>();
        var tempDirectoriesToDelete = new List<FileSystemPath>();

        var inputFolder = FileSystemPath.Parse(args[0]);
        var targetFolder = FileSystemPath.Parse(args[1]);

        // Executable icon generator timestamp must be included in timestamps of output items
        // to guarantee regeneration of output files in case, when generator itself is updated.
        var path = Assembly.GetExecutingAssembly().Location;
        if (path == null)
          throw new Exception("Could not get executing assembly location");
        var selfPath = FileSystemPath.Parse(path);
        var selfTimestamp = selfPath.FileModificationTimeUtc;

        var deployedPackagesIdentity = DeployedPackagesDiscovery.CreateFromFolder(inputFolder);
        // Single requires exactly one discovered folder, and anything else fails the whole run.
        var folder = deployedPackagesIdentity.Folders.Single();

        // discover assemblies with icons
        var dllfiles = new List<FileSystemPath>();
        // Each pre-expanded metadata file is opened as structured storage and its package artifact
        // resolved. Files that have an assembly name are kept, with paths relative to the folder
        // location.
        foreach (var jetMetadataFileIdentity in folder.PreExpandedJetMetadataFiles)
          folder.Location.Combine(jetMetadataFileIdentity.Path).ReadStream(stream => StructuredStorages.OpenStream(stream, storage =>
          {
            DataFlow.Lifetimes.Using(lifetime =>
            {
              dllfiles.AddRange(new SerializedValuesResolver(lifetime, null, storage, null)
                .Resolve<ApplicationPackageArtifact>()
                .Files
                .Where(file => file.AssemblyName != null)
                .Select(file => folder.Location.Combine(file.LocalInstallPath)));
            });
          }));


        // generate icons and check whether they need to be regenerated
        foreach (var assemblyFile in dllfiles)
        {
          // A failing assembly is logged and the loop moves on. Since no touch time is recorded
          // for it, it is retried on the next run.
          try
          {
            if (!assemblyFile.ExistsFile)
            {
              Console.Error.WriteLine("WARN: file " + assemblyFile.FullPath + " does not exists but mentioned in the catalog files. Consider erasing Bin directory at " + inputFolder + " and re-running prepare working copy");
              continue;
            }
            var assemblyTimestamp = assemblyFile.FileModificationTimeUtc;

            // Directory with generated icons by this assembly
            var outputDirectory = targetFolder.Combine(assemblyFile.NameWithoutExtension);
            var touchFile = targetFolder.Combine("." + assemblyFile.NameWithoutExtension + ".touch");
            // Up to date only if the output folder and touch file both exist and the touch time is
            // not older than either the generator or the assembly.
            if (outputDirectory.ExistsDirectory && touchFile.ExistsFile && touchFile.FileModificationTimeUtc >= selfTimestamp && touchFile.FileModificationTimeUtc >= assemblyTimestamp)
            {
              Console.WriteLine("Icons for {0} is up-to-date", assemblyFile);
              continue;
            }

            Console.WriteLine("* Generating icons from {0} to {1}", assemblyFile, outputDirectory);
            Assembly asm;
            try
            {
              asm = Assembly.LoadFrom(assemblyFile.FullPath);
            }
            catch (BadImageFormatException)
            {
              Console.WriteLine("* Skipped {0}, because it has wrong image format", assemblyFile);
              continue;
            }

            // delete old dir
            if (outputDirectory.ExistsDirectory)
            {
              // The old output is renamed with a per-run suffix, so the slow delete can run later
              // in parallel with the file writes.
              var newPath = outputDirectory.AddSuffix(".to.delete." + DateTime.Now.ToFileTimeUtc());
              outputDirectory.Move(newPath);
              tempDirectoriesToDelete.Add(newPath);
            }
            // Removes whatever is still at the path after the move, so CreateDirectory starts from
            // an empty folder.
            FileSystemPathEx.Delete(outputDirectory);
            outputDirectory.CreateDirectory();

            List<Icon> output;

            var iconPackIdentifiers = GetAssemblyIconPackIdentifiers_Xamlv3(asm);
            output = new List<Icon>();
            foreach (var iconPack in iconPackIdentifiers)
              output.AddRange(GetIcons_Xamlv3(asm, iconPack));

            output.AddRange(GetIcons_Csv1(asm));
            Console.WriteLine("Write {0} icons to {1} for assembly {2}", output.Count, outputDirectory.FullPath, asm.FullName);
            WriteIcons(output, outputDirectory, filesToWrite);

            // Stamped with the newer of the two times, so the >= checks pass next run until either
            // file changes. This is reached only if WriteIcons did not throw.
            touchFileTimestamps[touchFile] = selfTimestamp > assemblyTimestamp ? selfTimestamp : assemblyTimestamp;
          }
          catch (Exception ex)
          {
            Console.Error.WriteLine(ex.RenderException().FullText);
          }
        }
        Console.WriteLine("* Writing icons to disk");

        var tasks = new List<Task>(); // that's intentionally two-step cleaning
        tempDirectoriesToDelete.ForEach(dir => tasks.Add(Task.Run(() => FileSystemPathEx.Delete(dir))));
        // Deletions and writes run concurrently. WaitAll throws if any task fails, which skips the
        // .iml and every touch update and returns 1.
        filesToWrite.ForEach(kv => tasks.Add(Task.Run(()=> FileSystemPathOpenEx.WriteAllBytes(kv.Key, kv.Value))));

        Task.WaitAll(tasks.ToArray());

        // Runs after the writes because it inspects the output folders' contents.
        WriteIconsIml(targetFolder.Combine("resharper-icons.iml"), targetFolder, dllfiles);
        Console.WriteLine("* Updating timestamps");
        // Missing touch files are created empty, then given the recorded time. This runs last, so
        // an interrupted run leaves the assemblies marked stale.
        var touches = touchFileTimestamps.Select(item=>Task.Run((()=>
        {
          if (!item.Key.ExistsFile)
            item.Key.OpenFileForWriting().Close();
          item.Key.FileModificationTimeUtc = item.Value;
        }))).ToArray();
        
        Task.WaitAll(touches);

        Console.WriteLine("Icon generator finished in {0} ms", stopwatch.ElapsedMilliseconds);

        return 0;
      }
      catch (Exception ex)
      {
        // Any failure that reaches here yields exit code 1.
        Console.Error.WriteLine("Exception: " + ex.RenderException(null, true).FullText);
        return 1;
      }
    }
  }
}
