/*
 * Defines a root model that keeps four synchronized members: a session property, an initialized
 * flag, a logging level, and a map of additional loggers keyed by int. It also defines
 * GetItemsResult, a value holder for a list of project items. The protocol-based constructor
 * creates the four members with fixed ids, registers read/write pairs for every type and enum
 * carried over the protocol, and then binds the model. Init and Identify pass binding and
 * identification on to each member in the same fixed order. GetItemsResult compares by list
 * contents and serializes itself through static delegates that are registered alongside the other
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
namespace JetBrains.Platform.MsBuildModel
{
    /// <summary>
    /// Root model object: it owns the four members and forwards lifetime binding, identification
    /// and printing to them.
    /// </summary>
    public class MsBuildModel : RdBindableBase
    {
        private readonly RdProperty<Session> _Session;
        private readonly RdProperty<bool> _Initialized;
        private readonly RdProperty<RdLoggingLevel> _LoggingLevel;
        private readonly RdMap<int, RdAdditionalLogger> _AdditionalLoggers;
        
        /// <summary>
        /// Exposed as interfaces, so callers read and set values or subscribe without reaching the
        /// concrete RdProperty or RdMap instances held in the fields.
        /// </summary>
        public IRdProperty<Session> Session
        {
            get { return _Session; }
        }
        
        public IRdProperty<bool> Initialized
        {
            get { return _Initialized; }
        }
        
        public IRdProperty<RdLoggingLevel> LoggingLevel
        {
            get { return _LoggingLevel; }
        }
        
        /// <summary>
        /// Exposed as a viewable map: callers can observe entries being added or removed under an
        /// int key, not just read the current contents.
        /// </summary>
        public IViewableMap<int, RdAdditionalLogger> AdditionalLoggers
        {
            get { return _AdditionalLoggers; }
        }
        
        /// <summary>
        /// This constructor only validates and stores the members. It does not register serializers
        /// or bind anything, so a model built this way is not attached to a protocol until the
        /// caller binds it.
        /// </summary>
        public MsBuildModel
        (
            RdProperty<Session> session,
            RdProperty<bool> initialized,
            RdProperty<RdLoggingLevel> loggingLevel,
            RdMap<int, RdAdditionalLogger> additionalLoggers
        )
        {
            // Each of the four arguments is checked before any field is assigned, so a null
            // argument throws before any field or OptimizeNested flag is set.
            if (session == null) throw new ArgumentNullException("session");
            if (initialized == null) throw new ArgumentNullException("initialized");
            if (loggingLevel == null) throw new ArgumentNullException("loggingLevel");
            if (additionalLoggers == null) throw new ArgumentNullException("additionalLoggers");
            
            _Session = session;
            _Initialized = initialized;
            _LoggingLevel = loggingLevel;
            _AdditionalLoggers = additionalLoggers;
            // OptimizeNested is set on initialized, loggingLevel and additionalLoggers, but not on
            // session.
            initialized.OptimizeNested = true;
            loggingLevel.OptimizeNested = true;
            additionalLoggers.OptimizeNested = true;
        }
        
        /// <summary>
        /// Adds a read/write delegate pair for every data type, and a RegisterEnum call for every
        /// enum, to the protocol's serializer table. The third argument is null in every call. Only
        /// the protocol constructor calls this.
        /// </summary>
        private void Register(ISerializers serializers)
        {
            // Enums are registered with RegisterEnum and no delegates, unlike the data types
            // below, which each supply their own static Read and Write.
            serializers.RegisterEnum<RdLoggingLevel>();
            serializers.Register<RdAdditionalLogger>(RdAdditionalLogger.Read, RdAdditionalLogger.Write, null);
            serializers.Register<RdLoadError>(RdLoadError.Read, RdLoadError.Write, null);
            serializers.Register<RdProjectProperty>(RdProjectProperty.Read, RdProjectProperty.Write, null);
            serializers.Register<RdProjectMetadata>(RdProjectMetadata.Read, RdProjectMetadata.Write, null);
            serializers.Register<RdTaskItem>(RdTaskItem.Read, RdTaskItem.Write, null);
            serializers.Register<RdTargetResult>(RdTargetResult.Read, RdTargetResult.Write, null);
            serializers.Register<RdProjectItemDefinition>(RdProjectItemDefinition.Read, RdProjectItemDefinition.Write, null);
            serializers.Register<RdProjectImportId>(RdProjectImportId.Read, RdProjectImportId.Write, null);
            serializers.Register<RdThisProjectItemId>(RdThisProjectItemId.Read, RdThisProjectItemId.Write, null);
            serializers.Register<RdImportedProjectItemId>(RdImportedProjectItemId.Read, RdImportedProjectItemId.Write, null);
            serializers.Register<RdEvaluatedProjectItemId>(RdEvaluatedProjectItemId.Read, RdEvaluatedProjectItemId.Write, null);
            serializers.Register<RdProjectItem>(RdProjectItem.Read, RdProjectItem.Write, null);
            serializers.Register<RdProjectWildcardItem>(RdProjectWildcardItem.Read, RdProjectWildcardItem.Write, null);
            serializers.Register<RdProjectImport>(RdProjectImport.Read, RdProjectImport.Write, null);
            serializers.Register<RdProjectConfiguration>(RdProjectConfiguration.Read, RdProjectConfiguration.Write, null);
            serializers.Register<RdProjectDescription>(RdProjectDescription.Read, RdProjectDescription.Write, null);
            serializers.Register<RdProject>(RdProject.Read, RdProject.Write, null);
            serializers.Register<RdInputProperty>(RdInputProperty.Read, RdInputProperty.Write, null);
            serializers.Register<RdProjectLoadContext>(RdProjectLoadContext.Read, RdProjectLoadContext.Write, null);
            serializers.Register<RdProjectLoadResult>(RdProjectLoadResult.Read, RdProjectLoadResult.Write, null);
            serializers.Register<RdProjectFileContent>(RdProjectFileContent.Read, RdProjectFileContent.Write, null);
            serializers.Register<RdProjectId>(RdProjectId.Read, RdProjectId.Write, null);
            serializers.Register<GetItemsResult>(GetItemsResult.Read, GetItemsResult.Write, null);
            serializers.Register<RdGetProjectFileContext>(RdGetProjectFileContext.Read, RdGetProjectFileContext.Write, null);
            serializers.Register<RdGetProjectFileResult>(RdGetProjectFileResult.Read, RdGetProjectFileResult.Write, null);
            serializers.RegisterEnum<RdAddImportLocation>();
            serializers.Register<RdAddImportContext>(RdAddImportContext.Read, RdAddImportContext.Write, null);
            serializers.Register<RdAddItemContext>(RdAddItemContext.Read, RdAddItemContext.Write, null);
            serializers.Register<RdUpdateItemContext>(RdUpdateItemContext.Read, RdUpdateItemContext.Write, null);
            serializers.Register<RdUpdateItemWithMetadataContext>(RdUpdateItemWithMetadataContext.Read, RdUpdateItemWithMetadataContext.Write, null);
            serializers.Register<RdRemoveItemContext>(RdRemoveItemContext.Read, RdRemoveItemContext.Write, null);
            serializers.Register<RdAddConfigurationItem>(RdAddConfigurationItem.Read, RdAddConfigurationItem.Write, null);
            serializers.Register<RdModifyConfigurationsContext>(RdModifyConfigurationsContext.Read, RdModifyConfigurationsContext.Write, null);
            serializers.Register<RdCalculatePropertiesContext>(RdCalculatePropertiesContext.Read, RdCalculatePropertiesContext.Write, null);
            serializers.Register<RdCalculatePropertiesConfiguration>(RdCalculatePropertiesConfiguration.Read, RdCalculatePropertiesConfiguration.Write, null);
            serializers.Register<RdCalculatePropertiesResult>(RdCalculatePropertiesResult.Read, RdCalculatePropertiesResult.Write, null);
            serializers.Register<RdSaveProperty>(RdSaveProperty.Read, RdSaveProperty.Write, null);
            serializers.Register<RdSavePropertiesContext>(RdSavePropertiesContext.Read, RdSavePropertiesContext.Write, null);
            serializers.Register<Project>(Project.Read, Project.Write, null);
            serializers.Register<ProjectPropertiesRequest>(ProjectPropertiesRequest.Read, ProjectPropertiesRequest.Write, null);
            serializers.Register<ProjectPropertiesSet>(ProjectPropertiesSet.Read, ProjectPropertiesSet.Write, null);
            serializers.Register<RdEditProjectPropertiesConfiguration>(RdEditProjectPropertiesConfiguration.Read, RdEditProjectPropertiesConfiguration.Write, null);
            serializers.Register<RdEditProjectProperties>(RdEditProjectProperties.Read, RdEditProjectProperties.Write, null);
            serializers.Register<RdEditProjectPropertiesSession>(RdEditProjectPropertiesSession.Read, RdEditProjectPropertiesSession.Write, null);
            serializers.Register<ToolsetContext>(ToolsetContext.Read, ToolsetContext.Write, null);
            serializers.Register<ProjectModelSession>(ProjectModelSession.Read, ProjectModelSession.Write, null);
            serializers.RegisterEnum<RdBuildEventType>();
            serializers.RegisterEnum<RdOutputEventType>();
            serializers.Register<RdBuildEvent>(RdBuildEvent.Read, RdBuildEvent.Write, null);
            serializers.Register<RdBuildOutputEvent>(RdBuildOutputEvent.Read, RdBuildOutputEvent.Write, null);
            serializers.Register<RdCopyTaskResult>(RdCopyTaskResult.Read, RdCopyTaskResult.Write, null);
            serializers.Register<RdCopyTaskGlobalProperties>(RdCopyTaskGlobalProperties.Read, RdCopyTaskGlobalProperties.Write, null);
            serializers.Register<RdBuildProjectItem>(RdBuildProjectItem.Read, RdBuildProjectItem.Write, null);
            serializers.Register<RdBuildResult>(RdBuildResult.Read, RdBuildResult.Write, null);
            serializers.Register<RdBuildRequest>(RdBuildRequest.Read, RdBuildRequest.Write, null);
            serializers.RegisterEnum<RdVerbosityLevel>();
            serializers.RegisterEnum<RdMessageImportance>();
            serializers.Register<RdBuildSessionContext>(RdBuildSessionContext.Read, RdBuildSessionContext.Write, null);
            serializers.RegisterEnum<RdConsoleColor>();
            serializers.Register<RdOutputMessage>(RdOutputMessage.Read, RdOutputMessage.Write, null);
            serializers.Register<RdOutputEventForProject>(RdOutputEventForProject.Read, RdOutputEventForProject.Write, null);
            serializers.Register<RdBuildEventForProject>(RdBuildEventForProject.Read, RdBuildEventForProject.Write, null);
            serializers.Register<RdCopyTaskContext>(RdCopyTaskContext.Read, RdCopyTaskContext.Write, null);
            serializers.Register<RdBuildSession>(RdBuildSession.Read, RdBuildSession.Write, null);
        }
        
        /// <summary>
        /// Builds the four members with their serializers and fixed ids 1001 to 1004, in the order
        /// session, initialized, loggingLevel, additionalLoggers. Then it registers the types and
        /// binds the model under its runtime type name.
        /// </summary>
        public MsBuildModel(Lifetime lifetime, IProtocol protocol) : this
        (
            session: new RdProperty<Session>(JetBrains.Platform.MsBuildModel.Session.Read, JetBrains.Platform.MsBuildModel.Session.Write).Static(1001),
            initialized: new RdProperty<bool>(Serializers.ReadBool, Serializers.WriteBool).Static(1002),
            loggingLevel: new RdProperty<RdLoggingLevel>(ReadRdLoggingLevel, WriteRdLoggingLevel).Static(1003),
            additionalLoggers: new RdMap<int, RdAdditionalLogger>(Serializers.ReadInt, Serializers.WriteInt, RdAdditionalLogger.Read, RdAdditionalLogger.Write).Static(1004)
        )
        {
            // Registration runs before Bind, so the serializer table already holds every model
            // type when the model and its members are attached to the protocol.
            Register(protocol.Serializers);	
            Bind(lifetime, protocol, GetType().Name);
        }
        
        /// <summary>
        /// Binds each member under a fixed string name, with this model as parent, for the given
        /// lifetime.
        /// </summary>
        protected override void Init(Lifetime lifetime)
        {
            _Session.BindEx(lifetime, this, "session");
            _Initialized.BindEx(lifetime, this, "initialized");
            _LoggingLevel.BindEx(lifetime, this, "loggingLevel");
            _AdditionalLoggers.BindEx(lifetime, this, "additionalLoggers");
        }
        
        /// <summary>
        /// Identifies the members in the same order as Init binds them.
        /// </summary>
        public override void Identify(IIdentities ids)
        {
            _Session.IdentifyEx(ids);
            _Initialized.IdentifyEx(ids);
            _LoggingLevel.IdentifyEx(ids);
            _AdditionalLoggers.IdentifyEx(ids);
        }
        
        #region Constants
        /// <summary>
        /// Static delegates that handle RdLoggingLevel through the generic enum reader and writer.
        /// The protocol constructor passes them to the loggingLevel property, and static fields are
        /// initialized before any instance is created.
        /// </summary>
        public static CtxReadDelegate<RdLoggingLevel> ReadRdLoggingLevel = Serializers.ReadEnum<RdLoggingLevel>;
        public static CtxWriteDelegate<RdLoggingLevel> WriteRdLoggingLevel = Serializers.WriteEnum<RdLoggingLevel>;
        #endregion
        /// <summary>
        /// Writes a header line, then one indented "name = value" line per member in declaration
        /// order, then a closing parenthesis without a newline.
        /// </summary>
        public override void Print(PrettyPrinter printer)
        {
            printer.Println("MsBuildModel (");
            using (printer.IndentCookie())
            {
                printer.Print("session = "); _Session.PrintEx(printer); printer.Println();
                printer.Print("initialized = "); _Initialized.PrintEx(printer); printer.Println();
                printer.Print("loggingLevel = "); _LoggingLevel.PrintEx(printer); printer.Println();
                printer.Print("additionalLoggers = "); _AdditionalLoggers.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }
        /// <summary>
        /// Renders through a single-line printer, so the multi-line layout of Print collapses into
        /// one string.
        /// </summary>
        public override string ToString()
        {
            var printer = new SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }
    }
    /// <summary>
    /// Immutable wrapper around a list of project items. It compares by element sequence and can be
    /// serialized through its static Read and Write delegates.
    /// </summary>
    public class GetItemsResult : IPrintable, IEquatable<GetItemsResult>
    {
        /// <summary>
        /// The setter is private, but the list itself stays mutable, so changing its contents after
        /// construction changes the results of Equals and GetHashCode.
        /// </summary>
        public List<RdProjectItem> Items {get; private set;}
        
        public GetItemsResult (List<RdProjectItem> items)
        {
            // A null list is rejected, so Items is never null after construction.
            if (items == null) throw new ArgumentNullException("items");
            Items = items;
        }
        #region Equals/hashcode
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match is required, so an instance of a subclass never equals a plain
            // GetItemsResult, even with identical items.
            if (obj.GetType() != GetType()) return false;
            return Equals((GetItemsResult) obj);
        }
        /// <summary>
        /// Compares element by element in order using each item's own Equals. For example, lists
        /// [a, b] and [b, a] are unequal, and two empty lists are equal.
        /// </summary>
        public bool Equals(GetItemsResult other)
        {
            // No == overload is declared on this type, so this is a reference check against null.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            
            return Items.SequenceEqual(other.Items);
        }
        /// <summary>
        /// Uses the multiply-by-31 accumulation pattern. With only one field and a starting hash of
        /// 0, the result is 0 * 31 + h = h, where h is the collection hash of Items.
        /// </summary>
        public override int GetHashCode()
        {
            // Unchecked, so arithmetic overflow wraps around instead of throwing when the method
            // is later extended with more fields.
            unchecked
            {
                var hash = 0;
                hash = hash * 31 + CollectionUtil.GetHashCode(Items);
                return hash;
            }
        }
        #endregion
        #region Serializer
        
        /// <summary>
        /// The list reader is built once from the element reader. The Read lambda below looks it up
        /// only when it is called, so field declaration order does not matter.
        /// </summary>
        public static CtxReadDelegate<List<RdProjectItem>> ReadRdProjectItemList = SerializersEx.List(RdProjectItem.Read);
        /// <summary>
        /// Reads the items list, then runs it through the public constructor, so the null check
        /// there applies to deserialized values too.
        /// </summary>
        public static CtxReadDelegate<GetItemsResult> Read = (ctx, reader) =>
        {
            var Items = ReadRdProjectItemList(ctx, reader);
            var result = new GetItemsResult(Items);
            return result;
        };
        
        public static CtxWriteDelegate<List<RdProjectItem>> WriteRdProjectItemList = SerializersEx.List(RdProjectItem.Write);
        /// <summary>
        /// Writes only the items list, mirroring Read, so the wire format is exactly the serialized
        /// list.
        /// </summary>
        public static CtxWriteDelegate<GetItemsResult> Write = (ctx, writer, value) =>
        {
            WriteRdProjectItemList(ctx, writer, value.Items);
        };
        #endregion
        
        /// <summary>
        /// Same layout as the model's Print: a header, one indented "items = ..." line, and a
        /// closing parenthesis.
        /// </summary>
        public void Print(PrettyPrinter printer)
        {
            printer.Println("GetItemsResult (");
            using (printer.IndentCookie())
            {
                printer.Print("items = "); Items.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }
        /// <summary>
        /// Produces a one-line rendering of Print, suitable for logs and debugger output.
        /// </summary>
        public override string ToString()
        {
            var printer = new SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }
    }
}
