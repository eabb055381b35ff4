/*
 * Pairs a file path with its full text. It gives value equality on both strings, hashing,
 * pretty-printing, and a wire format of two plain strings written and read in the order path, then
 * text.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;
using JetBrains.Util;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdProjectFileContent : IPrintable, IEquatable<RdProjectFileContent>
  {
    //fields
    public string Path {get; private set;}
    public string Text {get; private set;}
    //methods
    public RdProjectFileContent(string path, string text)
    {
      // Both values are required. An empty path or empty text is accepted, but null throws before
      // anything is assigned.
      if (path == null) throw new ArgumentNullException("path");
      if (text == null) throw new ArgumentNullException("text");
      Path = path;
      Text = text;
    }
    
    
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      if (other.GetType() != GetType()) return false;
      return Equals((RdProjectFileContent)other);
    }
    
    public bool Equals(RdProjectFileContent other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Both comparisons are ordinal and case-sensitive. Two instances with the same path but any
      // difference in text, including whitespace, are unequal.
      return  Path == other.Path
        && Text == other.Text;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        // The path's hash is multiplied by 31 before the text's hash is added, so identical path
        // and text values placed in the opposite fields usually hash differently.
        __r = __r * 31 + Path.GetHashCode();
        __r = __r * 31 + Text.GetHashCode();
        return __r;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdProjectFileContent (");
      using (printer.IndentCookie())
      {
        printer.Print("path = "); Path.PrintEx(printer); printer.Println();
        printer.Print("text = "); Text.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    //serializer.delegate
    public static CtxReadDelegate<RdProjectFileContent> Read = (ctx, reader) => 
    {
      // Path is read before text, matching the order Write uses below.
      string path = reader.ReadString();
      string text = reader.ReadString();
      RdProjectFileContent __value = new RdProjectFileContent(path, text);
      return __value;
    };
    
    //serializer.delegate
    public static CtxWriteDelegate<RdProjectFileContent> Write = (ctx, writer, value) =>
    {
      // Swapping these two writes would silently exchange path and text on the reading side.
      writer.Write(value.Path);
      writer.Write(value.Text);
    }
    ;
  }
}
