/*
 * Defines a bindable Rd object that pairs fixed inputs with a reactive RdEditProjectProperties
 * property named "evaluatedResult", exposed as EvaluatedResult. The inputs are a project file path
 * and a list of RdInputProperty entries. Public construction and deserialization both go through
 * the private constructor, which sets OptimizeNested on the property. Identify gives the property
 * its identities, and Init binds it to a lifetime under the "evaluatedResult" name. Write sends
 * the path, the input list and then the property's own serialized state. Read takes them back in
 * that order and rebuilds the session around the decoded property.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdEditProjectPropertiesSession : JetBrains.Platform.RdFramework.Base.RdBindableBase
  {
    /// <summary>
    /// These are plain values set once in the constructor; unlike _EvaluatedResult, they are not
    /// bound.
    /// </summary>
    public string ProjectFilePath { get; private set; }
    public System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdInputProperty> Properties { get; private set; }
    
    private readonly JetBrains.Platform.RdFramework.Impl.RdProperty<JetBrains.Platform.MsBuildModel.RdEditProjectProperties> _EvaluatedResult;
    
    public JetBrains.Platform.RdFramework.Util.IRdProperty<JetBrains.Platform.MsBuildModel.RdEditProjectProperties> EvaluatedResult => _EvaluatedResult;
    
    /// <summary>
    /// Both the public constructor and Read end here, so OptimizeNested is set on the property of
    /// every instance.
    /// </summary>
    private RdEditProjectPropertiesSession(string projectFilePath, System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdInputProperty> properties, JetBrains.Platform.RdFramework.Impl.RdProperty<JetBrains.Platform.MsBuildModel.RdEditProjectProperties> evaluatedResult)
    {
      if (projectFilePath == null) throw new System.ArgumentNullException("projectFilePath");
      if (properties == null) throw new System.ArgumentNullException("properties");
      if (evaluatedResult == null) throw new System.ArgumentNullException("evaluatedResult");
      ProjectFilePath = projectFilePath;
      Properties = properties;
      _EvaluatedResult = evaluatedResult;
      evaluatedResult.OptimizeNested = true;
    }
    
    /// <summary>
    /// Creates a fresh property wired with RdEditProjectProperties' Read and Write, which it uses
    /// for its value.
    /// </summary>
    public RdEditProjectPropertiesSession(string projectFilePath, System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdInputProperty> properties) : this(projectFilePath, properties, new JetBrains.Platform.RdFramework.Impl.RdProperty<JetBrains.Platform.MsBuildModel.RdEditProjectProperties>(JetBrains.Platform.MsBuildModel.RdEditProjectProperties.Read, JetBrains.Platform.MsBuildModel.RdEditProjectProperties.Write))
    {
    }
    protected override void Init(Lifetime lifetime)
    {
      // Only the evaluated result is bound, because the path and the input list are plain data
      // with nothing to bind.
      _EvaluatedResult.BindEx(lifetime, this, "evaluatedResult");
    }
    public override void Identify(JetBrains.Platform.RdFramework.IIdentities ids)
    {
      // Only the evaluated result takes identities. The path and the input list carry none.
      _EvaluatedResult.IdentifyEx(ids);
    }
    public override void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdEditProjectPropertiesSession (");
      using (printer.IndentCookie())
      {
        printer.Print("projectFilePath = "); ProjectFilePath.PrintEx(printer); printer.Println();
        printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
        // Prints the property through PrintEx, next to the plain fields.
        printer.Print("evaluatedResult = "); _EvaluatedResult.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new JetBrains.Platform.RdFramework.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdInputProperty>> ReadRdInputPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdInputProperty.Read);
    
    /// <summary>
    /// Reads the path, the input list and then the property, mirroring Write. The private
    /// constructor then rechecks all three for null.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdEditProjectPropertiesSession> Read = (ctx, reader) =>
    {
      var projectFilePath = reader.ReadString();
      var properties  = ReadRdInputPropertyList(ctx, reader);
      var _EvaluatedResult = JetBrains.Platform.RdFramework.Impl.RdProperty<JetBrains.Platform.MsBuildModel.RdEditProjectProperties>.Read(ctx, reader, JetBrains.Platform.MsBuildModel.RdEditProjectProperties.Read, JetBrains.Platform.MsBuildModel.RdEditProjectProperties.Write);
      return new RdEditProjectPropertiesSession(projectFilePath ,properties ,_EvaluatedResult);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdInputProperty>> WriteRdInputPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdInputProperty.Write);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdEditProjectPropertiesSession> Write = (ctx, writer, value) =>
    {
      writer.Write(value.ProjectFilePath);
      WriteRdInputPropertyList(ctx, writer, value.Properties);
      // Writes the property's own state with RdProperty.Write rather than its bare value, so Read
      // can rebuild it with RdProperty.Read.
      JetBrains.Platform.RdFramework.Impl.RdProperty<JetBrains.Platform.MsBuildModel.RdEditProjectProperties>.Write(ctx, writer, value._EvaluatedResult);
    };
  }
}
