/*
 * Decides whether designer load failures come from Visual Studio assemblies. Any
 * FileNotFoundException whose lowercased message contains a listed name counts, and the caller can
 * then show ComparabilityProblemMessage.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External
{
  public class VsComparabilityProcessor
  {
    private static readonly List<string> vsCorrespondedAssemblies = new List<string>{ "envdte" };

    public static string ComparabilityProblemMessage
      => "Unable to load Windows Forms Designer because one or more controls are using Visual Studio related assemblies";

    public static bool HasVsRelatedErrors(IEnumerable<Exception> exceptions)
    {
      foreach (var exception in exceptions)
      {
        var fileNotFoundException = exception as System.IO.FileNotFoundException;
        if (fileNotFoundException != null)
        {
          foreach (var vsCorrespondedAssembly in vsCorrespondedAssemblies)
          {
            // Matching is by substring, so a message naming EnvDTE.dll or EnvDTE80 matches
            // "envdte".
            if (exception.Message.ToLower().Contains(vsCorrespondedAssembly))
              return true;
          }
        }
      }

      return false;
    }
  }
}
