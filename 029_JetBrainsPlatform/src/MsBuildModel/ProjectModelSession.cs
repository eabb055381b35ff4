/*
 * Groups the shared state of one protocol session: a reactive map from project id to project, an
 * endpoint that answers a properties request with a property set, a plain toolset context value, a
 * property that may hold an edit-properties session or null, and the shutdown signal passed to the
 * base class. The public constructor builds empty parts and hands each reactive part the Read and
 * Write delegates of its key and value types. Read builds the same parts from a stream in the
 * order Write emits them, and both constructors end in the private one. Init binds each reactive
 * part by name, and Identify gives ids to the same parts. Print and ToString produce a readable
 * dump.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Util.NetFramework;
using JetBrains.Platform.RdFramework.Util.NetStandard;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// <p>Session exchange model for MsBuildEvaluateModel protocol.</p>
  /// </summary>
  public class ProjectModelSession : Session
  {
    /// <summary>
    /// Keyed by project id; callers see it only through the IViewableMap type of the Projects
    /// property.
    /// </summary>
    private readonly RdMap<RdProjectId, Project> _Projects;
    /// <summary>
    /// Takes a ProjectPropertiesRequest and replies with a ProjectPropertiesSet; the four delegates
    /// given at construction serialize both types.
    /// </summary>
    private readonly RdEndpoint<ProjectPropertiesRequest, ProjectPropertiesSet> _EvaluateProjectProperties;
    /// <summary>
    /// Built with the nullable serializer pair declared below, so its value may be null.
    /// </summary>
    private readonly RdProperty<RdEditProjectPropertiesSession> _EditPropertiesSession;
    
    public IViewableMap<RdProjectId, Project> Projects {get { return _Projects;}}
    public RdEndpoint<ProjectPropertiesRequest, ProjectPropertiesSet> EvaluateProjectProperties {get { return _EvaluateProjectProperties;}}
    /// <summary>
    /// Plain value with a private setter, assigned only in the constructor; Init and Identify leave
    /// it out, so it travels only through Read and Write.
    /// </summary>
    public ToolsetContext ToolsetContext {get; private set; }
    public IRdProperty<RdEditProjectPropertiesSession> EditPropertiesSession {get { return _EditPropertiesSession;}}
    
    
    
    
    #region Ctor
    
    /// <summary>
    /// Shared by the public constructor and by Read, so both paths run the same null checks on the
    /// four stored parts. A null for any of them throws ArgumentNullException; shutdown is passed
    /// to the base without a check here.
    /// </summary>
    private ProjectModelSession
    (
      RdMap<RdProjectId, Project> projects, 
      RdEndpoint<ProjectPropertiesRequest, ProjectPropertiesSet> evaluateProjectProperties, 
      ToolsetContext toolsetContext, 
      RdProperty<RdEditProjectPropertiesSession> editPropertiesSession, 
      RdVoidSignal shutdown
    ) : base(shutdown)
    {
      if (projects == null) throw new ArgumentNullException("projects");
      if (evaluateProjectProperties == null) throw new ArgumentNullException("evaluateProjectProperties");
      if (toolsetContext == null) throw new ArgumentNullException("toolsetContext");
      if (editPropertiesSession == null) throw new ArgumentNullException("editPropertiesSession");
      
      _Projects = projects;
      _EvaluateProjectProperties = evaluateProjectProperties;
      ToolsetContext = toolsetContext;
      _EditPropertiesSession = editPropertiesSession;
    }
    
    /// <summary>
    /// Starts a session with an empty project map, an endpoint with no handler set here, and an
    /// unset edit-session property; only the toolset context comes from the caller.
    /// </summary>
    public ProjectModelSession(ToolsetContext toolsetContext) : this
    (
      new RdMap<RdProjectId, Project>(RdProjectId.Read, RdProjectId.Write, Project.Read, Project.Write), 
      new RdEndpoint<ProjectPropertiesRequest, ProjectPropertiesSet>(ProjectPropertiesRequest.Read, ProjectPropertiesRequest.Write, ProjectPropertiesSet.Read, ProjectPropertiesSet.Write), 
      toolsetContext, 
      new RdProperty<RdEditProjectPropertiesSession>(ReadRdEditProjectPropertiesSessionNullable, WriteRdEditProjectPropertiesSessionNullable), 
      new RdVoidSignal()
    ) {}
    #endregion
    #region Primitive methods
    
    /// <summary>
    /// Binds each reactive part to the given lifetime with this session as parent, under a fixed
    /// name per part; the toolset context is not bound because it is not a reactive part.
    /// </summary>
    protected override void Init(Lifetime lifetime)
    {
      _Projects.BindEx(lifetime, this, "projects");
      _EvaluateProjectProperties.BindEx(lifetime, this, "evaluateProjectProperties");
      _EditPropertiesSession.BindEx(lifetime, this, "editPropertiesSession");
      _Shutdown.BindEx(lifetime, this, "shutdown");
    }
    
    
    /// <summary>
    /// Assigns ids to the same four parts that Init binds, in the same order.
    /// </summary>
    public override void Identify(IIdentities ids)
    {
      _Projects.IdentifyEx(ids);
      _EvaluateProjectProperties.IdentifyEx(ids);
      _EditPropertiesSession.IdentifyEx(ids);
      _Shutdown.IdentifyEx(ids);
    }
    
    
    /// <summary>
    /// Prints every field on its own indented line in declaration order, including the toolset
    /// context that Init skips.
    /// </summary>
    public override void Print(PrettyPrinter printer)
    {
      printer.Println("ProjectModelSession (");
      using(printer.IndentCookie()) {
        printer.Print("projects = "); _Projects.PrintEx(printer); printer.Println();
        printer.Print("evaluateProjectProperties = "); _EvaluateProjectProperties.PrintEx(printer); printer.Println();
        printer.Print("toolsetContext = "); ToolsetContext.PrintEx(printer); printer.Println();
        printer.Print("editPropertiesSession = "); _EditPropertiesSession.PrintEx(printer); printer.Println();
        printer.Print("shutdown = "); _Shutdown.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    #endregion
    
    /// <summary>
    /// Runs the same Print logic into a single-line printer, so the indented layout collapses into
    /// one string.
    /// </summary>
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    
    
    #region Static Serializers
    
    /// <summary>
    /// Wraps the plain session reader so that a null property value can be read back as null.
    /// </summary>
    public static CtxReadDelegate<RdEditProjectPropertiesSession>  ReadRdEditProjectPropertiesSessionNullable = Serializers.NullableClass(RdEditProjectPropertiesSession.Read);
    
    
    /// <summary>
    /// Reads projects, endpoint, toolset context, edit session and shutdown in exactly the order
    /// Write emits them; if either side changes order, every later field reads the wrong bytes. The
    /// result goes through the private constructor, so its null checks apply to the decoded parts.
    /// </summary>
    public static CtxReadDelegate<ProjectModelSession>  Read = (ctx, reader) => 
    {
      var projects = RdMap<RdProjectId, Project>.Read(ctx, reader, RdProjectId.Read, RdProjectId.Write, Project.Read, Project.Write);
      var evaluateProjectProperties = RdEndpoint<ProjectPropertiesRequest, ProjectPropertiesSet>.Read(ctx, reader, ProjectPropertiesRequest.Read, ProjectPropertiesRequest.Write, ProjectPropertiesSet.Read, ProjectPropertiesSet.Write);
      var toolsetContext = ToolsetContext.Read(ctx, reader);
      var editPropertiesSession = RdProperty<RdEditProjectPropertiesSession>.Read(ctx, reader, ReadRdEditProjectPropertiesSessionNullable, WriteRdEditProjectPropertiesSessionNullable);
      var shutdown = RdVoidSignal.Read(ctx, reader);
      return new ProjectModelSession(projects, evaluateProjectProperties, toolsetContext, editPropertiesSession, shutdown);
    };
    

    /// <summary>
    /// Write-side match of the nullable reader above; the property serializer uses the two as a
    /// pair.
    /// </summary>
    public static CtxWriteDelegate<RdEditProjectPropertiesSession>  WriteRdEditProjectPropertiesSessionNullable = Serializers.NullableClass(RdEditProjectPropertiesSession.Write);
    
    
    /// <summary>
    /// Emits the five parts in the same order Read expects. It takes the private fields directly,
    /// so the map is written as an RdMap and not through its IViewableMap view.
    /// </summary>
    public static CtxWriteDelegate<ProjectModelSession>  Write = (ctx, writer, value) => 
    {
      RdMap<RdProjectId, Project>.Write(ctx, writer, value._Projects);
      RdEndpoint<ProjectPropertiesRequest, ProjectPropertiesSet>.Write(ctx, writer, value._EvaluateProjectProperties);
      ToolsetContext.Write(ctx, writer, value.ToolsetContext);
      RdProperty<RdEditProjectPropertiesSession>.Write(ctx, writer, value._EditPropertiesSession);
      RdVoidSignal.Write(ctx, writer, value._Shutdown);
    };
    #endregion
    
    
  }
}
