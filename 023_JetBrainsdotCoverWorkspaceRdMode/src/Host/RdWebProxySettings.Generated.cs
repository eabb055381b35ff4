/*
 * Holds an optional web proxy address and optional credentials, any of which may be null, and
 * carries them over the protocol. Unlike models whose fields are required, each string here goes
 * through a nullable wrapper around the plain string serializer. Read and Write must therefore use
 * the same wrapper and the same Url, Login, Password order. Equality and hashing treat two nulls
 * as equal and hash a null field as 0, so settings with all three fields null compare equal and
 * hash to 0.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// <p>The web proxy a report may use; no address means no proxy.</p>
  /// </summary>
  public class RdWebProxySettings : IPrintable, IEquatable<RdWebProxySettings>
  {
    [CanBeNull] public string Url { get; private set; }
    [CanBeNull] public string Login { get; private set; }
    [CanBeNull] public string Password { get; private set; }
    
    /// <summary>
    /// There are no checks, so any combination is accepted, including credentials with no address;
    /// nothing here ties the fields together.
    /// </summary>
    public RdWebProxySettings([CanBeNull] string url, [CanBeNull] string login, [CanBeNull] string password)
    {
      Url = url;
      Login = login;
      Password = password;
    }
    
    public void Deconstruct([CanBeNull] out string url, [CanBeNull] out string login, [CanBeNull] out string password)
    {
      url = Url;
      login = Login;
      password = Password;
    }
    
    public static CtxReadDelegate<RdWebProxySettings> Read = (ctx, reader) =>
    {
      var url = ReadStringNullable(ctx, reader);
      var login = ReadStringNullable(ctx, reader);
      var password = ReadStringNullable(ctx, reader);
      var _result = new RdWebProxySettings(url, login, password);
      return _result;
    };
    /// <summary>
    /// Read is declared above this field but looks ReadStringNullable up only when it is invoked,
    /// after static initialization has set the field, so the textual order of the two fields does
    /// not matter.
    /// </summary>
    public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass<string>(Serializers.ReadString);
    
    public static CtxWriteDelegate<RdWebProxySettings> Write = (ctx, writer, value) =>
    {
      WriteStringNullable(ctx, writer, value.Url);
      WriteStringNullable(ctx, writer, value.Login);
      WriteStringNullable(ctx, writer, value.Password);
    };
    /// <summary>
    /// Pairs with ReadStringNullable; both wrap the plain string serializer the same way, so the
    /// nullable marker written here is the one that Read expects.
    /// </summary>
    public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass<string>(Serializers.WriteString);
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdWebProxySettings) obj);
    }
    
    public bool Equals(RdWebProxySettings other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static object.Equals returns true when both values are null and false when only one
      // is; otherwise it compares the strings by value.
      return Equals(Url, other.Url) && Equals(Login, other.Login) && Equals(Password, other.Password);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // A null field adds 0, so settings whose fields are all null hash to 0, the same hash that
        // a null-safe caller would expect for empty settings.
        hash = hash * 31 + (Url != null ? Url.GetHashCode() : 0);
        hash = hash * 31 + (Login != null ? Login.GetHashCode() : 0);
        hash = hash * 31 + (Password != null ? Password.GetHashCode() : 0);
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdWebProxySettings (");
      using (printer.IndentCookie())
      {
        printer.Print("url = "); Url.PrintEx(printer); printer.Println();
        printer.Print("login = "); Login.PrintEx(printer); printer.Println();
        printer.Print("password = "); Password.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
