/*
 * Defines the contract types for a JetBrains Rd protocol model about test coverage: two bindable
 * objects that expose asynchronous remote calls, and four immutable value classes that carry data
 * between the peers. Each value class is serialized by a static Write delegate that emits its
 * fields in a fixed order. A matching Read delegate reads them back in the same order and passes
 * them to the public constructor, so the two orders must change together. The bindable classes
 * write their RdId first and then each RdCall, and register those calls as named bindable
 * children. Equality and hashing are structural over all fields, and Print/ToString render the
 * same fields through a PrettyPrinter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Core;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Serialization;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// Bindable object with two remote calls: one asks whether coverage data for a given test is
  /// still up to date and answers with a bool, the other takes no argument and returns a string.
  /// </summary>
  public class RdTestCoverageDataStatusChecker : RdBindableBase
  {
    [NotNull] private readonly RdCall<RdUnitTestSessionTestId, bool> _CoverageDataIsUpToDate;
    [NotNull] private readonly RdCall<Unit, string> _GetCoverageDataChangedSignalId;
    
    [NotNull] public IRdCall<RdUnitTestSessionTestId, bool> CoverageDataIsUpToDate => _CoverageDataIsUpToDate;
    [NotNull] public IRdCall<Unit, string> GetCoverageDataChangedSignalId => _GetCoverageDataChangedSignalId;
    
    /// <summary>
    /// Shared by the public constructor and by Read, so calls built locally and calls deserialized
    /// from the wire get the same Async flag and child registration.
    /// </summary>
    private RdTestCoverageDataStatusChecker([NotNull] RdCall<RdUnitTestSessionTestId, bool> coverageDataIsUpToDate, [NotNull] RdCall<Unit, string> getCoverageDataChangedSignalId)
    {
      if (coverageDataIsUpToDate == null) throw new ArgumentNullException("coverageDataIsUpToDate");
      if (getCoverageDataChangedSignalId == null) throw new ArgumentNullException("getCoverageDataChangedSignalId");
      _CoverageDataIsUpToDate = coverageDataIsUpToDate;
      _GetCoverageDataChangedSignalId = getCoverageDataChangedSignalId;
      
      // Both calls are flagged Async before they are registered as children, so the flag is
      // already set by the time this object, and with it each call, is bound.
      _CoverageDataIsUpToDate.Async = true;
      _GetCoverageDataChangedSignalId.Async = true;
      // The string keys name each child, and binding this object also binds the calls registered
      // here; a call left out of BindableChildren would stay unbound and could not be invoked.
      BindableChildren.Add(new KeyValuePair<string, object>("coverageDataIsUpToDate", _CoverageDataIsUpToDate));
      BindableChildren.Add(new KeyValuePair<string, object>("getCoverageDataChangedSignalId", _GetCoverageDataChangedSignalId));
    }
    
    /// <summary>
    /// Builds fresh calls whose request and response serializers match the field types: the first
    /// call sends a RdUnitTestSessionTestId and receives a bool, the second sends Unit (nothing)
    /// and receives a string.
    /// </summary>
    public RdTestCoverageDataStatusChecker() : this(
      new RdCall<RdUnitTestSessionTestId, bool>(RdUnitTestSessionTestId.Read, RdUnitTestSessionTestId.Write, Serializers.ReadBool, Serializers.WriteBool),
      new RdCall<Unit, string>(Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadString, Serializers.WriteString)
    ) {}
    
    public override void Print(PrettyPrinter printer)
    {
      printer.Println("RdTestCoverageDataStatusChecker (");
      // Disposing the cookie at the end of the using block restores the previous indentation, so
      // the closing parenthesis lines up with the opening line.
      using (printer.IndentCookie())
      {
        printer.Print("coverageDataIsUpToDate = "); _CoverageDataIsUpToDate.PrintEx(printer); printer.Println();
        printer.Print("getCoverageDataChangedSignalId = "); _GetCoverageDataChangedSignalId.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    /// <summary>
    /// Sends the same Print output to a SingleLinePrettyPrinter, so the text matches Print but
    /// comes out on one line.
    /// </summary>
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads the RdId first and then the two calls, in the same order that Write emits them. WithId
    /// attaches the id that was read, so the rebuilt object matches the sender's identity.
    /// </summary>
    public static CtxReadDelegate<RdTestCoverageDataStatusChecker> Read = (ctx, reader) =>
		{
		  var id = RdId.Read(reader);
		  // The serializers passed here must match those in the public constructor; a mismatch
		  // would make this peer decode the request or response in a different format from the
		  // other side.
		  var coverageDataIsUpToDate = RdCall<RdUnitTestSessionTestId, bool>.Read(ctx, reader, RdUnitTestSessionTestId.Read, RdUnitTestSessionTestId.Write, Serializers.ReadBool, Serializers.WriteBool);
		  var getCoverageDataChangedSignalId = RdCall<Unit, string>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadString, Serializers.WriteString);
		  var res = new RdTestCoverageDataStatusChecker(coverageDataIsUpToDate, getCoverageDataChangedSignalId).WithId(id);
		  return res;
		};
    /// <summary>
    /// Writes in the order that Read expects: the object's RdId, then the up-to-date call, then the
    /// signal-id call.
    /// </summary>
    public static CtxWriteDelegate<RdTestCoverageDataStatusChecker> Write = (ctx, writer, value) =>
		{
		  value.RdId.Write(writer);
		  RdCall<RdUnitTestSessionTestId, bool>.Write(ctx, writer, value._CoverageDataIsUpToDate);
		  RdCall<Unit, string>.Write(ctx, writer, value._GetCoverageDataChangedSignalId);
		};
  }
  
  /// <summary>
  /// Immutable value pairing one test id with the coverage entries of its methods; two instances
  /// are equal when the ids are equal and the method lists hold equal elements in the same order.
  /// </summary>
  public class RdTestCoverageInfo : IPrintable, IEquatable<RdTestCoverageInfo>
  {
    [NotNull] public RdUnitTestSessionTestId TestId {get; private set;}
    [NotNull] public List<RdMethodCoverageInfo> MethodsCoverageInfo {get; private set;}
    
    /// <summary>
    /// Both arguments are required; a null throws ArgumentNullException, so TestId and
    /// MethodsCoverageInfo are never null afterwards.
    /// </summary>
    public RdTestCoverageInfo([NotNull] RdUnitTestSessionTestId testId, [NotNull] List<RdMethodCoverageInfo> methodsCoverageInfo)
    {
      if (testId == null) throw new ArgumentNullException("testId");
      if (methodsCoverageInfo == null) throw new ArgumentNullException("methodsCoverageInfo");
      TestId = testId;
      MethodsCoverageInfo = methodsCoverageInfo;
    }
    
    public void Deconstruct([NotNull] out RdUnitTestSessionTestId testId, [NotNull] out List<RdMethodCoverageInfo> methodsCoverageInfo)
    {
      testId = TestId;
      methodsCoverageInfo = MethodsCoverageInfo;
    }
    
    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact-type check means an instance of a derived type never equals an instance of this
      // type, even when every field matches.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdTestCoverageInfo) obj);
    }
    
    public bool Equals(RdTestCoverageInfo other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual compares element by element and in order, so lists [a, b] and [b, a] are not
      // equal, while two separate lists with equal elements in the same order are.
      return Equals(TestId, other.TestId) && MethodsCoverageInfo.SequenceEqual(other.MethodsCoverageInfo);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        // Folds the field hashes with multiplier 31 inside unchecked, so an overflow wraps around
        // instead of throwing. For example, hashes 2 and 5 give 0*31+2 = 2, then 2*31+5 = 67.
        var hash = 0;
        hash = hash * 31 + TestId.GetHashCode();
        // ContentHashCode hashes the list's elements rather than the list reference, which keeps
        // GetHashCode consistent with the content-based Equals above.
        hash = hash * 31 + MethodsCoverageInfo.ContentHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdTestCoverageInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("testId = "); TestId.PrintEx(printer); printer.Println();
        printer.Print("methodsCoverageInfo = "); MethodsCoverageInfo.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads the test id and then the method list, the same order in which Write emits them.
    /// </summary>
    public static CtxReadDelegate<RdTestCoverageInfo> Read = (ctx, reader) =>
		{
		  var testId = RdUnitTestSessionTestId.Read(ctx, reader);
		  // ReadRdMethodCoverageInfoList is declared below this delegate. That is safe because the
		  // lambda only looks up the field when it runs, and by then all static initializers have
		  // run.
		  var methodsCoverageInfo = ReadRdMethodCoverageInfoList(ctx, reader);
		  RdTestCoverageInfo res = new RdTestCoverageInfo(testId, methodsCoverageInfo);
		  return res;
		};
    
    /// <summary>
    /// Builds a list reader from the element reader, applying RdMethodCoverageInfo.Read to every
    /// element; WriteRdMethodCoverageInfoList below is its mirror and must stay paired with it.
    /// </summary>
    public static CtxReadDelegate<List<RdMethodCoverageInfo>> ReadRdMethodCoverageInfoList = SerializersEx.List(RdMethodCoverageInfo.Read);
    public static CtxWriteDelegate<RdTestCoverageInfo> Write = (ctx, writer, value) =>
		{
		  RdUnitTestSessionTestId.Write(ctx, writer, value.TestId);
		  WriteRdMethodCoverageInfoList(ctx, writer, value.MethodsCoverageInfo);
		};
    
    public static CtxWriteDelegate<List<RdMethodCoverageInfo>> WriteRdMethodCoverageInfoList = SerializersEx.List(RdMethodCoverageInfo.Write);}
  
  /// <summary>
  /// Immutable details about the riskiest method of a type. Namespace and AssemblyName may be null;
  /// RiskiestMethodName may not.
  /// </summary>
  public class RdTypeRiskMetricDetails : IPrintable, IEquatable<RdTypeRiskMetricDetails>
  {
    [CanBeNull] public string Namespace {get; private set;}
    [CanBeNull] public string AssemblyName {get; private set;}
    public int RiskiestMethodNodeId {get; private set;}
    [NotNull] public string RiskiestMethodName {get; private set;}
    public int RiskiestMethodCyclomaticComplexity {get; private set;}
    public int RiskiestMethodCoveragePercent {get; private set;}
    
    /// <summary>
    /// Only riskiestMethodName is null-checked; the two nullable strings and the three integers are
    /// stored as given, with no range check on the complexity or the percentage.
    /// </summary>
    public RdTypeRiskMetricDetails([CanBeNull] string @namespace, [CanBeNull] string assemblyName, int riskiestMethodNodeId, [NotNull] string riskiestMethodName, int riskiestMethodCyclomaticComplexity, int riskiestMethodCoveragePercent)
    {
      if (riskiestMethodName == null) throw new ArgumentNullException("riskiestMethodName");
      Namespace = @namespace;
      AssemblyName = assemblyName;
      RiskiestMethodNodeId = riskiestMethodNodeId;
      RiskiestMethodName = riskiestMethodName;
      RiskiestMethodCyclomaticComplexity = riskiestMethodCyclomaticComplexity;
      RiskiestMethodCoveragePercent = riskiestMethodCoveragePercent;
    }
    
    public void Deconstruct([CanBeNull] out string @namespace, [CanBeNull] out string assemblyName, out int riskiestMethodNodeId, [NotNull] out string riskiestMethodName, out int riskiestMethodCyclomaticComplexity, out int riskiestMethodCoveragePercent)
    {
      @namespace = Namespace;
      assemblyName = AssemblyName;
      riskiestMethodNodeId = RiskiestMethodNodeId;
      riskiestMethodName = RiskiestMethodName;
      riskiestMethodCyclomaticComplexity = RiskiestMethodCyclomaticComplexity;
      riskiestMethodCoveragePercent = RiskiestMethodCoveragePercent;
    }
    
    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdTypeRiskMetricDetails) obj);
    }
    
    public bool Equals(RdTypeRiskMetricDetails other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static Equals treats two null namespaces or assembly names as equal and a null against
      // a non-null value as unequal; the remaining fields are compared with ==.
      return Equals(Namespace, other.Namespace) && Equals(AssemblyName, other.AssemblyName) && RiskiestMethodNodeId == other.RiskiestMethodNodeId && RiskiestMethodName == other.RiskiestMethodName && RiskiestMethodCyclomaticComplexity == other.RiskiestMethodCyclomaticComplexity && RiskiestMethodCoveragePercent == other.RiskiestMethodCoveragePercent;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // A null Namespace or AssemblyName adds 0 to the hash, so two instances that differ only
        // by null versus a string whose hash is 0 collide, while Equals still tells them apart.
        hash = hash * 31 + (Namespace != null ? Namespace.GetHashCode() : 0);
        hash = hash * 31 + (AssemblyName != null ? AssemblyName.GetHashCode() : 0);
        hash = hash * 31 + RiskiestMethodNodeId.GetHashCode();
        hash = hash * 31 + RiskiestMethodName.GetHashCode();
        hash = hash * 31 + RiskiestMethodCyclomaticComplexity.GetHashCode();
        hash = hash * 31 + RiskiestMethodCoveragePercent.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdTypeRiskMetricDetails (");
      using (printer.IndentCookie())
      {
        printer.Print("namespace = "); Namespace.PrintEx(printer); printer.Println();
        printer.Print("assemblyName = "); AssemblyName.PrintEx(printer); printer.Println();
        printer.Print("riskiestMethodNodeId = "); RiskiestMethodNodeId.PrintEx(printer); printer.Println();
        printer.Print("riskiestMethodName = "); RiskiestMethodName.PrintEx(printer); printer.Println();
        printer.Print("riskiestMethodCyclomaticComplexity = "); RiskiestMethodCyclomaticComplexity.PrintEx(printer); printer.Println();
        printer.Print("riskiestMethodCoveragePercent = "); RiskiestMethodCoveragePercent.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// The two nullable strings go through the nullable-class reader, which marks whether a value
    /// is present. The name and the integers are read directly, so their order here must exactly
    /// mirror Write.
    /// </summary>
    public static CtxReadDelegate<RdTypeRiskMetricDetails> Read = (ctx, reader) =>
		{
		  var @namespace = ReadStringNullable(ctx, reader);
		  var assemblyName = ReadStringNullable(ctx, reader);
		  var riskiestMethodNodeId = reader.ReadInt();
		  // Read with the plain string reader because the constructor rejects a null name, and
		  // Write always writes it directly.
		  var riskiestMethodName = reader.ReadString();
		  var riskiestMethodCyclomaticComplexity = reader.ReadInt();
		  var riskiestMethodCoveragePercent = reader.ReadInt();
		  RdTypeRiskMetricDetails res = new RdTypeRiskMetricDetails(@namespace, assemblyName, riskiestMethodNodeId, riskiestMethodName, riskiestMethodCyclomaticComplexity, riskiestMethodCoveragePercent);
		  return res;
		};
    
    /// <summary>
    /// Wraps the plain string reader so that it can return null; Read uses it for Namespace and
    /// AssemblyName, and WriteStringNullable is its counterpart for writing.
    /// </summary>
    public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass(Serializers.ReadString);
    /// <summary>
    /// Emits namespace, assembly name, node id, method name, complexity and percentage, the same
    /// sequence in which Read consumes them.
    /// </summary>
    public static CtxWriteDelegate<RdTypeRiskMetricDetails> Write = (ctx, writer, value) =>
		{
		  WriteStringNullable(ctx, writer, value.Namespace);
		  WriteStringNullable(ctx, writer, value.AssemblyName);
		  writer.Write(value.RiskiestMethodNodeId);
		  writer.Write(value.RiskiestMethodName);
		  writer.Write(value.RiskiestMethodCyclomaticComplexity);
		  writer.Write(value.RiskiestMethodCoveragePercent);
		};
    
    public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass(Serializers.WriteString);}
  
  /// <summary>
  /// Immutable triple of a type's node id, its short name and its risk metric; equality compares
  /// all three fields.
  /// </summary>
  public class RdTypeRiskMetricInfo : IPrintable, IEquatable<RdTypeRiskMetricInfo>
  {
    public int TypeNodeId {get; private set;}
    [NotNull] public string ShortTypeName {get; private set;}
    public int RiskMetric {get; private set;}
    
    /// <summary>
    /// Only shortTypeName is null-checked; both integers are stored as given.
    /// </summary>
    public RdTypeRiskMetricInfo(int typeNodeId, [NotNull] string shortTypeName, int riskMetric)
    {
      if (shortTypeName == null) throw new ArgumentNullException("shortTypeName");
      TypeNodeId = typeNodeId;
      ShortTypeName = shortTypeName;
      RiskMetric = riskMetric;
    }
    
    public void Deconstruct(out int typeNodeId, [NotNull] out string shortTypeName, out int riskMetric)
    {
      typeNodeId = TypeNodeId;
      shortTypeName = ShortTypeName;
      riskMetric = RiskMetric;
    }
    
    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdTypeRiskMetricInfo) obj);
    }
    
    public bool Equals(RdTypeRiskMetricInfo other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // String == compares by value, so two instances built from separately created but equal
      // names are equal.
      return TypeNodeId == other.TypeNodeId && ShortTypeName == other.ShortTypeName && RiskMetric == other.RiskMetric;
    }
    
    /// <summary>
    /// Same 31-multiplier fold as the other value classes: with TypeNodeId hash 1, name hash 2 and
    /// metric hash 3, the result is (1*31+2)*31+3 = 1026.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + TypeNodeId.GetHashCode();
        hash = hash * 31 + ShortTypeName.GetHashCode();
        hash = hash * 31 + RiskMetric.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdTypeRiskMetricInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("typeNodeId = "); TypeNodeId.PrintEx(printer); printer.Println();
        printer.Print("shortTypeName = "); ShortTypeName.PrintEx(printer); printer.Println();
        printer.Print("riskMetric = "); RiskMetric.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads int, string, int in the same order that Write below emits them; the string is read as
    /// non-null to match the constructor's check.
    /// </summary>
    public static CtxReadDelegate<RdTypeRiskMetricInfo> Read = (ctx, reader) =>
		{
		  var typeNodeId = reader.ReadInt();
		  var shortTypeName = reader.ReadString();
		  var riskMetric = reader.ReadInt();
		  RdTypeRiskMetricInfo res = new RdTypeRiskMetricInfo(typeNodeId, shortTypeName, riskMetric);
		  return res;
		};
    public static CtxWriteDelegate<RdTypeRiskMetricInfo> Write = (ctx, writer, value) =>
		{
		  writer.Write(value.TypeNodeId);
		  writer.Write(value.ShortTypeName);
		  writer.Write(value.RiskMetric);
		};
  }
  
  /// <summary>
  /// Bindable object with one remote call that takes a RdUncoveredLinesReportBuilderArg and returns
  /// Unit, so the caller learns only that the call finished or failed.
  /// </summary>
  public class RdUncoveredLinesReportBuilder : RdBindableBase
  {
    [NotNull] private readonly RdCall<RdUncoveredLinesReportBuilderArg, Unit> _BuildReport;
    
    [NotNull] public IRdCall<RdUncoveredLinesReportBuilderArg, Unit> BuildReport => _BuildReport;
    
    /// <summary>
    /// Shared by the public constructor and by Read: it rejects a null call, marks it Async and
    /// registers it as the single named child.
    /// </summary>
    private RdUncoveredLinesReportBuilder([NotNull] RdCall<RdUncoveredLinesReportBuilderArg, Unit> buildReport)
    {
      if (buildReport == null) throw new ArgumentNullException("buildReport");
      _BuildReport = buildReport;
      
      _BuildReport.Async = true;
      BindableChildren.Add(new KeyValuePair<string, object>("buildReport", _BuildReport));
    }
    
    /// <summary>
    /// Builds a call whose request uses RdUncoveredLinesReportBuilderArg's serializers and whose
    /// response is void.
    /// </summary>
    public RdUncoveredLinesReportBuilder() : this(
      new RdCall<RdUncoveredLinesReportBuilderArg, Unit>(RdUncoveredLinesReportBuilderArg.Read, RdUncoveredLinesReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid)
    ) {}
    
    public override void Print(PrettyPrinter printer)
    {
      printer.Println("RdUncoveredLinesReportBuilder (");
      using (printer.IndentCookie())
      {
        printer.Print("buildReport = "); _BuildReport.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads the RdId and then the call, mirroring Write, and attaches the id with WithId.
    /// </summary>
    public static CtxReadDelegate<RdUncoveredLinesReportBuilder> Read = (ctx, reader) =>
		{
		  var id = RdId.Read(reader);
		  var buildReport = RdCall<RdUncoveredLinesReportBuilderArg, Unit>.Read(ctx, reader, RdUncoveredLinesReportBuilderArg.Read, RdUncoveredLinesReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid);
		  var res = new RdUncoveredLinesReportBuilder(buildReport).WithId(id);
		  return res;
		};
    /// <summary>
    /// Writes the object's RdId and then the call; Read relies on exactly this order.
    /// </summary>
    public static CtxWriteDelegate<RdUncoveredLinesReportBuilder> Write = (ctx, writer, value) =>
		{
		  value.RdId.Write(writer);
		  RdCall<RdUncoveredLinesReportBuilderArg, Unit>.Write(ctx, writer, value._BuildReport);
		};
  }
  
  /// <summary>
  /// Immutable argument for BuildReport made of three required strings: a file name, a source root
  /// and a progress id.
  /// </summary>
  public class RdUncoveredLinesReportBuilderArg : IPrintable, IEquatable<RdUncoveredLinesReportBuilderArg>
  {
    [NotNull] public string FileName {get; private set;}
    [NotNull] public string SourceRoot {get; private set;}
    [NotNull] public string ProgressId {get; private set;}
    
    /// <summary>
    /// Each string is checked for null separately; an empty string is accepted.
    /// </summary>
    public RdUncoveredLinesReportBuilderArg([NotNull] string fileName, [NotNull] string sourceRoot, [NotNull] string progressId)
    {
      if (fileName == null) throw new ArgumentNullException("fileName");
      if (sourceRoot == null) throw new ArgumentNullException("sourceRoot");
      if (progressId == null) throw new ArgumentNullException("progressId");
      FileName = fileName;
      SourceRoot = sourceRoot;
      ProgressId = progressId;
    }
    
    public void Deconstruct([NotNull] out string fileName, [NotNull] out string sourceRoot, [NotNull] out string progressId)
    {
      fileName = FileName;
      sourceRoot = SourceRoot;
      progressId = ProgressId;
    }
    
    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdUncoveredLinesReportBuilderArg) obj);
    }
    
    public bool Equals(RdUncoveredLinesReportBuilderArg other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // All three strings are compared by value; any difference, including in letter case, makes
      // the instances unequal.
      return FileName == other.FileName && SourceRoot == other.SourceRoot && ProgressId == other.ProgressId;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // None of the strings can be null here, because the constructor rejects null, so each one
        // is hashed without a null guard.
        hash = hash * 31 + FileName.GetHashCode();
        hash = hash * 31 + SourceRoot.GetHashCode();
        hash = hash * 31 + ProgressId.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdUncoveredLinesReportBuilderArg (");
      using (printer.IndentCookie())
      {
        printer.Print("fileName = "); FileName.PrintEx(printer); printer.Println();
        printer.Print("sourceRoot = "); SourceRoot.PrintEx(printer); printer.Println();
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads fileName, sourceRoot and progressId in that order, which must match the order used by
    /// Write below.
    /// </summary>
    public static CtxReadDelegate<RdUncoveredLinesReportBuilderArg> Read = (ctx, reader) =>
		{
		  var fileName = reader.ReadString();
		  var sourceRoot = reader.ReadString();
		  var progressId = reader.ReadString();
		  RdUncoveredLinesReportBuilderArg res = new RdUncoveredLinesReportBuilderArg(fileName, sourceRoot, progressId);
		  return res;
		};
    /// <summary>
    /// Writes the three strings in the constructor's parameter order, so Read can pass them
    /// straight to the constructor.
    /// </summary>
    public static CtxWriteDelegate<RdUncoveredLinesReportBuilderArg> Write = (ctx, writer, value) =>
		{
		  writer.Write(value.FileName);
		  writer.Write(value.SourceRoot);
		  writer.Write(value.ProgressId);
		};
  }
}
