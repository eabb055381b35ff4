/*
 * Carries an immutable description of a source code location (assembly, target framework, type,
 * member, method signature, explicitly implemented interface signature and a path of nested
 * functions) for transfer over the Rd protocol. It serves as the request argument of the coverage
 * tree mapper's TryFindCoverageNode call. Every field is optional. Write sends the six strings
 * through a nullable string serializer and then the list through a nullable list serializer built
 * on RdNestedFunctionInfo.Write. Read mirrors that order and hands the values to the constructor.
 * Equality, hashing and printing walk the same seven fields in the same order.
 */
namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  using System;
  using System.Collections.Generic;
  using JetBrains.Annotations;
  using JetBrains.Collections;
  using JetBrains.Diagnostics;
  using JetBrains.Lifetimes;
  using JetBrains.Rd;
  using JetBrains.Rd.Base;
  using JetBrains.Rd.Calc;
  using JetBrains.Rd.Impl;
  using JetBrains.Rd.Tasks;
  using JetBrains.Rd.Util;
  using JetBrains.Serialization;
  using JetBrains.Threading;
  
  public class RdSourceCodeInfo : IPrintable, IEquatable<RdSourceCodeInfo>
  {
    [CanBeNull]
    public string AssemblyName { get; private set; }
    [CanBeNull]
    public string TargetFrameworkId { get; private set; }
    [CanBeNull]
    public string FullyQualifiedTypeName { get; private set; }
    [CanBeNull]
    public string TypeMemberName { get; private set; }
    [CanBeNull]
    public string MethodSignature { get; private set; }
    [CanBeNull]
    public string ExplicitlyImplementedInterfaceSignature { get; private set; }
    /// <summary>
    /// The setter is private, but the list passed to the constructor is stored as is, so whoever
    /// holds that list can still add or remove entries afterwards.
    /// </summary>
    [CanBeNull]
    public List<RdNestedFunctionInfo> NestedFunctionsPath { get; private set; }
    
    /// <summary>
    /// No argument is checked: any mix of nulls, including a null list, is accepted and stored
    /// exactly as given.
    /// </summary>
    public RdSourceCodeInfo([CanBeNull] string assemblyName, [CanBeNull] string targetFrameworkId, [CanBeNull] string fullyQualifiedTypeName, [CanBeNull] string typeMemberName, [CanBeNull] string methodSignature, [CanBeNull] string explicitlyImplementedInterfaceSignature, [CanBeNull] List<RdNestedFunctionInfo> nestedFunctionsPath)
    {
      
      AssemblyName = assemblyName;
      TargetFrameworkId = targetFrameworkId;
      FullyQualifiedTypeName = fullyQualifiedTypeName;
      TypeMemberName = typeMemberName;
      MethodSignature = methodSignature;
      ExplicitlyImplementedInterfaceSignature = explicitlyImplementedInterfaceSignature;
      NestedFunctionsPath = nestedFunctionsPath;
    }
    /// <summary>
    /// Unpacks all seven fields with tuple syntax, for example var (asm, tfm, type, member, sig,
    /// iface, path) = info; the list comes back as the same reference the object holds.
    /// </summary>
    public void Deconstruct([CanBeNull] out string assemblyName, [CanBeNull] out string targetFrameworkId, [CanBeNull] out string fullyQualifiedTypeName, [CanBeNull] out string typeMemberName, [CanBeNull] out string methodSignature, [CanBeNull] out string explicitlyImplementedInterfaceSignature, [CanBeNull] out List<RdNestedFunctionInfo> nestedFunctionsPath)
    {
      assemblyName = this.AssemblyName;
      targetFrameworkId = this.TargetFrameworkId;
      fullyQualifiedTypeName = this.FullyQualifiedTypeName;
      typeMemberName = this.TypeMemberName;
      methodSignature = this.MethodSignature;
      explicitlyImplementedInterfaceSignature = this.ExplicitlyImplementedInterfaceSignature;
      nestedFunctionsPath = this.NestedFunctionsPath;
    }
    override public bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact type comparison keeps an instance of a derived class from ever equalling an
      // RdSourceCodeInfo, even when every field matches.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdSourceCodeInfo) obj);
    }
    
    public bool Equals(RdSourceCodeInfo other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Every field, the list included, goes through static object.Equals. A pair of nulls counts
      // as equal, and a null on only one side makes the whole result false.
      return Equals(AssemblyName, other.AssemblyName) && Equals(TargetFrameworkId, other.TargetFrameworkId) && Equals(FullyQualifiedTypeName, other.FullyQualifiedTypeName) && Equals(TypeMemberName, other.TypeMemberName) && Equals(MethodSignature, other.MethodSignature) && Equals(ExplicitlyImplementedInterfaceSignature, other.ExplicitlyImplementedInterfaceSignature) && Equals(NestedFunctionsPath, other.NestedFunctionsPath);
    }
    override public int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Fields fold in declaration order as hash*31+fieldHash, with null adding 0. For example,
        // if only AssemblyName were set, its string hash would be multiplied by 31 six more times,
        // wrapping under unchecked rather than throwing.
        hash = hash * 31 + (AssemblyName != null ? AssemblyName.GetHashCode() : 0);
        hash = hash * 31 + (TargetFrameworkId != null ? TargetFrameworkId.GetHashCode() : 0);
        hash = hash * 31 + (FullyQualifiedTypeName != null ? FullyQualifiedTypeName.GetHashCode() : 0);
        hash = hash * 31 + (TypeMemberName != null ? TypeMemberName.GetHashCode() : 0);
        hash = hash * 31 + (MethodSignature != null ? MethodSignature.GetHashCode() : 0);
        hash = hash * 31 + (ExplicitlyImplementedInterfaceSignature != null ? ExplicitlyImplementedInterfaceSignature.GetHashCode() : 0);
        hash = hash * 31 + (NestedFunctionsPath != null ? NestedFunctionsPath.ContentHashCode() : 0);
        return hash;
      }
    }
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdSourceCodeInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("assemblyName = "); AssemblyName.PrintEx(printer); printer.Println();
        printer.Print("targetFrameworkId = "); TargetFrameworkId.PrintEx(printer); printer.Println();
        printer.Print("fullyQualifiedTypeName = "); FullyQualifiedTypeName.PrintEx(printer); printer.Println();
        printer.Print("typeMemberName = "); TypeMemberName.PrintEx(printer); printer.Println();
        printer.Print("methodSignature = "); MethodSignature.PrintEx(printer); printer.Println();
        printer.Print("explicitlyImplementedInterfaceSignature = "); ExplicitlyImplementedInterfaceSignature.PrintEx(printer); printer.Println();
        printer.Print("nestedFunctionsPath = "); NestedFunctionsPath.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    override public string ToString()
    {
      // Renders the same layout Print produces, but through a SingleLinePrettyPrinter, which gives
      // a one-line form.
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdSourceCodeInfo> Read = (ctx, reader) =>
    {
      string assemblyName = ReadStringNullable(ctx, reader);
      string targetFrameworkId = ReadStringNullable(ctx, reader);
      string fullyQualifiedTypeName = ReadStringNullable(ctx, reader);
      string typeMemberName = ReadStringNullable(ctx, reader);
      string methodSignature = ReadStringNullable(ctx, reader);
      string explicitlyImplementedInterfaceSignature = ReadStringNullable(ctx, reader);
      // The list is read last because Write sends it last; reading the fields in any other order
      // would misinterpret the stream.
      List<RdNestedFunctionInfo> nestedFunctionsPath = ReadRdNestedFunctionInfoListNullable(ctx, reader);
      var res =  new RdSourceCodeInfo(assemblyName, targetFrameworkId, fullyQualifiedTypeName, typeMemberName, methodSignature, explicitlyImplementedInterfaceSignature, nestedFunctionsPath);
      return res;
    };
    public static CtxReadDelegate<string> ReadStringNullable = JetBrains.Rd.Impl.SerializersEx.NullableClass(JetBrains.Rd.Impl.Serializers.ReadString);
    /// <summary>
    /// Composes two wrappers. SerializersEx.List reads a sequence of RdNestedFunctionInfo using its
    /// Read delegate, and NullableClass lets the whole list be absent, so a null path survives the
    /// round trip.
    /// </summary>
    public static CtxReadDelegate<List<RdNestedFunctionInfo>> ReadRdNestedFunctionInfoListNullable = JetBrains.Rd.Impl.SerializersEx.NullableClass(JetBrains.Rd.Impl.SerializersEx.List<RdNestedFunctionInfo>(RdNestedFunctionInfo.Read));
    public static CtxWriteDelegate<RdSourceCodeInfo> Write = (ctx, writer, value) =>
    {
      WriteStringNullable(ctx, writer, value.AssemblyName);
      WriteStringNullable(ctx, writer, value.TargetFrameworkId);
      WriteStringNullable(ctx, writer, value.FullyQualifiedTypeName);
      WriteStringNullable(ctx, writer, value.TypeMemberName);
      WriteStringNullable(ctx, writer, value.MethodSignature);
      WriteStringNullable(ctx, writer, value.ExplicitlyImplementedInterfaceSignature);
      WriteRdNestedFunctionInfoListNullable(ctx, writer, value.NestedFunctionsPath);
    };
    /// <summary>
    /// This is the write-side twin of ReadStringNullable, and it lets any of the six optional
    /// strings be sent as null.
    /// </summary>
    public static CtxWriteDelegate<string> WriteStringNullable = JetBrains.Rd.Impl.SerializersEx.NullableClass(JetBrains.Rd.Impl.Serializers.WriteString);
    /// <summary>
    /// This must stay the mirror of ReadRdNestedFunctionInfoListNullable, pairing
    /// RdNestedFunctionInfo.Write with its Read, or a list written here could not be read back.
    /// </summary>
    public static CtxWriteDelegate<List<RdNestedFunctionInfo>> WriteRdNestedFunctionInfoListNullable = JetBrains.Rd.Impl.SerializersEx.NullableClass(JetBrains.Rd.Impl.SerializersEx.List<RdNestedFunctionInfo>(RdNestedFunctionInfo.Write));
  }
}
