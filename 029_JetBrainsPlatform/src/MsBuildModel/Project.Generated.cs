/*
 * Describes one project, keyed by a path string, as a bindable node that carries fifteen
 * endpoints, each typed by the request a caller sends and the response it gets back. The public
 * constructor builds fresh endpoints with their request and response serializers. The static Read
 * delegate rebuilds the same endpoints from a stream. Both paths end in the private constructor,
 * which rejects any null argument. Once attached, Identify and Init give each endpoint its
 * identity and its bound name under this node. Read, Write, Init, Identify and Print all walk the
 * members in one fixed order, and Read and Write depend on that order matching exactly.
 */
using System;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util.Logging;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel {
  /// <summary>
  /// Holds no logic beyond wiring: each endpoint is created once, stored in a readonly field and
  /// exposed through a getter, so callers work with the endpoint objects themselves.
  /// </summary>
  public class Project : RdBindableBase {
    /// <summary>
    /// In each endpoint type the first argument is the request type and the second the response
    /// type. The constructors supply reader and writer delegates for both, in that order.
    /// </summary>
    private readonly RdEndpoint<RdProjectLoadContext, RdProjectLoadResult> _LoadOrUpdate;
    /// <summary>
    /// Both sides are RdVoid, so this endpoint carries no payload in either direction and uses
    /// Serializers.ReadVoid and WriteVoid for request and response alike.
    /// </summary>
    private readonly RdEndpoint<RdVoid, RdVoid> _Unload;
    private readonly RdEndpoint<RdVoid, GetItemsResult> _GetItems;
    private readonly RdEndpoint<RdGetProjectFileContext, RdGetProjectFileResult> _GetProjectFile;
    private readonly RdEndpoint<RdAddImportContext, RdVoid> _AddImport;
    private readonly RdEndpoint<RdProjectImportId, RdVoid> _RemoveImport;
    /// <summary>
    /// _AddItem, _UpdateItem and _UpdateItemWithMetadata all answer with an RdProjectItemId; the
    /// three differ only in their request type.
    /// </summary>
    private readonly RdEndpoint<RdAddItemContext, RdProjectItemId> _AddItem;
    private readonly RdEndpoint<RdUpdateItemContext, RdProjectItemId> _UpdateItem;
    private readonly RdEndpoint<RdUpdateItemWithMetadataContext, RdProjectItemId> _UpdateItemWithMetadata;
    private readonly RdEndpoint<RdRemoveItemContext, RdVoid> _RemoveItem;
    /// <summary>
    /// _EnsureIncluded and _EnsureExcluded have identical types, so the compiler cannot tell them
    /// apart. Only their position in the constructor, Read and Write, and their bound names,
    /// distinguish them. Swapping either order would silently exchange the two endpoints instead of
    /// failing.
    /// </summary>
    private readonly RdEndpoint<RdProjectItemId, RdVoid> _EnsureIncluded;
    private readonly RdEndpoint<RdProjectItemId, RdVoid> _EnsureExcluded;
    private readonly RdEndpoint<RdModifyConfigurationsContext, RdVoid> _ModifyConfigurations;
    private readonly RdEndpoint<RdCalculatePropertiesContext, RdCalculatePropertiesResult> _CalculateProperties;
    private readonly RdEndpoint<RdSavePropertiesContext, RdVoid> _SaveProperties;
    /// <summary>
    /// Set only by the private constructor after a null check and never changed afterwards. It is
    /// the first value written and read in the serialized form, and it is printed, but it is
    /// neither bound nor identified.
    /// </summary>
    public string ProjectPath { get; private set; }

    public RdEndpoint<RdProjectLoadContext, RdProjectLoadResult> LoadOrUpdate {
      get { return _LoadOrUpdate; }
    }

    public RdEndpoint<RdVoid, RdVoid> Unload {
      get { return _Unload; }
    }

    public RdEndpoint<RdVoid, GetItemsResult> GetItems {
      get { return _GetItems; }
    }

    public RdEndpoint<RdGetProjectFileContext, RdGetProjectFileResult> GetProjectFile {
      get { return _GetProjectFile; }
    }

    public RdEndpoint<RdAddImportContext, RdVoid> AddImport {
      get { return _AddImport; }
    }

    public RdEndpoint<RdProjectImportId, RdVoid> RemoveImport {
      get { return _RemoveImport; }
    }

    public RdEndpoint<RdAddItemContext, RdProjectItemId> AddItem {
      get { return _AddItem; }
    }

    public RdEndpoint<RdUpdateItemContext, RdProjectItemId> UpdateItem {
      get { return _UpdateItem; }
    }

    public RdEndpoint<RdUpdateItemWithMetadataContext, RdProjectItemId> UpdateItemWithMetadata {
      get { return _UpdateItemWithMetadata; }
    }

    public RdEndpoint<RdRemoveItemContext, RdVoid> RemoveItem {
      get { return _RemoveItem; }
    }

    public RdEndpoint<RdProjectItemId, RdVoid> EnsureIncluded {
      get { return _EnsureIncluded; }
    }

    public RdEndpoint<RdProjectItemId, RdVoid> EnsureExcluded {
      get { return _EnsureExcluded; }
    }

    public RdEndpoint<RdModifyConfigurationsContext, RdVoid> ModifyConfigurations {
      get { return _ModifyConfigurations; }
    }

    public RdEndpoint<RdCalculatePropertiesContext, RdCalculatePropertiesResult> CalculateProperties {
      get { return _CalculateProperties; }
    }

    public RdEndpoint<RdSavePropertiesContext, RdVoid> SaveProperties {
      get { return _SaveProperties; }
    }

    /// <summary>
    /// Shared by the public constructor and the Read delegate, so every instance, however it is
    /// created, passes the same checks. Parameters follow the field order used throughout the
    /// class.
    /// </summary>
    private Project(string projectPath, RdEndpoint<RdProjectLoadContext, RdProjectLoadResult> loadOrUpdate, RdEndpoint<RdVoid, RdVoid> unload, RdEndpoint<RdVoid, GetItemsResult> getItems, RdEndpoint<RdGetProjectFileContext, RdGetProjectFileResult> getProjectFile, RdEndpoint<RdAddImportContext, RdVoid> addImport, RdEndpoint<RdProjectImportId, RdVoid> removeImport, RdEndpoint<RdAddItemContext, RdProjectItemId> addItem, RdEndpoint<RdUpdateItemContext, RdProjectItemId> updateItem, RdEndpoint<RdUpdateItemWithMetadataContext, RdProjectItemId> updateItemWithMetadata, RdEndpoint<RdRemoveItemContext, RdVoid> removeItem, RdEndpoint<RdProjectItemId, RdVoid> ensureIncluded, RdEndpoint<RdProjectItemId, RdVoid> ensureExcluded, RdEndpoint<RdModifyConfigurationsContext, RdVoid> modifyConfigurations, RdEndpoint<RdCalculatePropertiesContext, RdCalculatePropertiesResult> calculateProperties, RdEndpoint<RdSavePropertiesContext, RdVoid> saveProperties) {
      // Each of the sixteen arguments is checked in parameter order. The first null one aborts
      // construction with an ArgumentNullException carrying that parameter's name, and no field is
      // assigned until every check has passed.
      if (projectPath == null) throw new ArgumentNullException("projectPath");
      if (loadOrUpdate == null) throw new ArgumentNullException("loadOrUpdate");
      if (unload == null) throw new ArgumentNullException("unload");
      if (getItems == null) throw new ArgumentNullException("getItems");
      if (getProjectFile == null) throw new ArgumentNullException("getProjectFile");
      if (addImport == null) throw new ArgumentNullException("addImport");
      if (removeImport == null) throw new ArgumentNullException("removeImport");
      if (addItem == null) throw new ArgumentNullException("addItem");
      if (updateItem == null) throw new ArgumentNullException("updateItem");
      if (updateItemWithMetadata == null) throw new ArgumentNullException("updateItemWithMetadata");
      if (removeItem == null) throw new ArgumentNullException("removeItem");
      if (ensureIncluded == null) throw new ArgumentNullException("ensureIncluded");
      if (ensureExcluded == null) throw new ArgumentNullException("ensureExcluded");
      if (modifyConfigurations == null) throw new ArgumentNullException("modifyConfigurations");
      if (calculateProperties == null) throw new ArgumentNullException("calculateProperties");
      if (saveProperties == null) throw new ArgumentNullException("saveProperties");
      // Stores the path and each endpoint as given, so the objects built by the public constructor
      // or by Read are the ones the getters later return.
      ProjectPath = projectPath;
      _LoadOrUpdate = loadOrUpdate;
      _Unload = unload;
      _GetItems = getItems;
      _GetProjectFile = getProjectFile;
      _AddImport = addImport;
      _RemoveImport = removeImport;
      _AddItem = addItem;
      _UpdateItem = updateItem;
      _UpdateItemWithMetadata = updateItemWithMetadata;
      _RemoveItem = removeItem;
      _EnsureIncluded = ensureIncluded;
      _EnsureExcluded = ensureExcluded;
      _ModifyConfigurations = modifyConfigurations;
      _CalculateProperties = calculateProperties;
      _SaveProperties = saveProperties;
    }

    /// <summary>
    /// Builds each endpoint with four delegates: read and write for the request type, then read and
    /// write for the response type, with RdVoid sides using Serializers.ReadVoid and WriteVoid. The
    /// two RdProjectItemId-to-RdVoid endpoints get separate but identically built instances. A null
    /// projectPath passes through to the private constructor and throws there.
    /// </summary>
    public Project(string projectPath) : this(projectPath, new RdEndpoint<RdProjectLoadContext, RdProjectLoadResult>(RdProjectLoadContext.Read, RdProjectLoadContext.Write, RdProjectLoadResult.Read, RdProjectLoadResult.Write), new RdEndpoint<RdVoid, RdVoid>(Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdVoid, GetItemsResult>(Serializers.ReadVoid, Serializers.WriteVoid, GetItemsResult.Read, GetItemsResult.Write), new RdEndpoint<RdGetProjectFileContext, RdGetProjectFileResult>(RdGetProjectFileContext.Read, RdGetProjectFileContext.Write, RdGetProjectFileResult.Read, RdGetProjectFileResult.Write), new RdEndpoint<RdAddImportContext, RdVoid>(RdAddImportContext.Read, RdAddImportContext.Write, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdProjectImportId, RdVoid>(RdProjectImportId.Read, RdProjectImportId.Write, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdAddItemContext, RdProjectItemId>(RdAddItemContext.Read, RdAddItemContext.Write, RdProjectItemId.Read, RdProjectItemId.Write), new RdEndpoint<RdUpdateItemContext, RdProjectItemId>(RdUpdateItemContext.Read, RdUpdateItemContext.Write, RdProjectItemId.Read, RdProjectItemId.Write), new RdEndpoint<RdUpdateItemWithMetadataContext, RdProjectItemId>(RdUpdateItemWithMetadataContext.Read, RdUpdateItemWithMetadataContext.Write, RdProjectItemId.Read, RdProjectItemId.Write), new RdEndpoint<RdRemoveItemContext, RdVoid>(RdRemoveItemContext.Read, RdRemoveItemContext.Write, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdProjectItemId, RdVoid>(RdProjectItemId.Read, RdProjectItemId.Write, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdProjectItemId, RdVoid>(RdProjectItemId.Read, RdProjectItemId.Write, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdModifyConfigurationsContext, RdVoid>(RdModifyConfigurationsContext.Read, RdModifyConfigurationsContext.Write, Serializers.ReadVoid, Serializers.WriteVoid), new RdEndpoint<RdCalculatePropertiesContext, RdCalculatePropertiesResult>(RdCalculatePropertiesContext.Read, RdCalculatePropertiesContext.Write, RdCalculatePropertiesResult.Read, RdCalculatePropertiesResult.Write), new RdEndpoint<RdSavePropertiesContext, RdVoid>(RdSavePropertiesContext.Read, RdSavePropertiesContext.Write, Serializers.ReadVoid, Serializers.WriteVoid)) {
    }

    /// <summary>
    /// Binds every endpoint to the given lifetime with this node as parent and a camelCase name
    /// that matches the label Print uses for the same field. Editing a name string changes the name
    /// that endpoint is bound under. A new endpoint field that is not added to this list is not
    /// bound here.
    /// </summary>
    protected override void Init(Lifetime lifetime) {
      _LoadOrUpdate.BindEx(lifetime, this, "loadOrUpdate");
      _Unload.BindEx(lifetime, this, "unload");
      _GetItems.BindEx(lifetime, this, "getItems");
      _GetProjectFile.BindEx(lifetime, this, "getProjectFile");
      _AddImport.BindEx(lifetime, this, "addImport");
      _RemoveImport.BindEx(lifetime, this, "removeImport");
      _AddItem.BindEx(lifetime, this, "addItem");
      _UpdateItem.BindEx(lifetime, this, "updateItem");
      _UpdateItemWithMetadata.BindEx(lifetime, this, "updateItemWithMetadata");
      _RemoveItem.BindEx(lifetime, this, "removeItem");
      _EnsureIncluded.BindEx(lifetime, this, "ensureIncluded");
      _EnsureExcluded.BindEx(lifetime, this, "ensureExcluded");
      _ModifyConfigurations.BindEx(lifetime, this, "modifyConfigurations");
      _CalculateProperties.BindEx(lifetime, this, "calculateProperties");
      _SaveProperties.BindEx(lifetime, this, "saveProperties");
    }

    /// <summary>
    /// Passes the same identity source to each endpoint in field order. Like Init, it has to cover
    /// every endpoint field; ProjectPath is a plain string and takes no part.
    /// </summary>
    public override void Identify(IIdentities ids) {
      _LoadOrUpdate.IdentifyEx(ids);
      _Unload.IdentifyEx(ids);
      _GetItems.IdentifyEx(ids);
      _GetProjectFile.IdentifyEx(ids);
      _AddImport.IdentifyEx(ids);
      _RemoveImport.IdentifyEx(ids);
      _AddItem.IdentifyEx(ids);
      _UpdateItem.IdentifyEx(ids);
      _UpdateItemWithMetadata.IdentifyEx(ids);
      _RemoveItem.IdentifyEx(ids);
      _EnsureIncluded.IdentifyEx(ids);
      _EnsureExcluded.IdentifyEx(ids);
      _ModifyConfigurations.IdentifyEx(ids);
      _CalculateProperties.IdentifyEx(ids);
      _SaveProperties.IdentifyEx(ids);
    }

    /// <summary>
    /// Writes a header line, then one "name = value" line per member inside the indented block,
    /// then a closing parenthesis with no trailing newline. The labels use the same camelCase names
    /// as Init.
    /// </summary>
    public override void Print(PrettyPrinter printer) {
      printer.Println("Project (");
      // Disposing the cookie at the end of the using block restores the outer indentation before
      // the closing parenthesis is printed.
      using (printer.IndentCookie()) {
        printer.Print("projectPath = "); (ProjectPath).PrintEx(printer); printer.Println();
        printer.Print("loadOrUpdate = "); (_LoadOrUpdate).PrintEx(printer); printer.Println();
        printer.Print("unload = "); (_Unload).PrintEx(printer); printer.Println();
        printer.Print("getItems = "); (_GetItems).PrintEx(printer); printer.Println();
        printer.Print("getProjectFile = "); (_GetProjectFile).PrintEx(printer); printer.Println();
        printer.Print("addImport = "); (_AddImport).PrintEx(printer); printer.Println();
        printer.Print("removeImport = "); (_RemoveImport).PrintEx(printer); printer.Println();
        printer.Print("addItem = "); (_AddItem).PrintEx(printer); printer.Println();
        printer.Print("updateItem = "); (_UpdateItem).PrintEx(printer); printer.Println();
        printer.Print("updateItemWithMetadata = "); (_UpdateItemWithMetadata).PrintEx(printer); printer.Println();
        printer.Print("removeItem = "); (_RemoveItem).PrintEx(printer); printer.Println();
        printer.Print("ensureIncluded = "); (_EnsureIncluded).PrintEx(printer); printer.Println();
        printer.Print("ensureExcluded = "); (_EnsureExcluded).PrintEx(printer); printer.Println();
        printer.Print("modifyConfigurations = "); (_ModifyConfigurations).PrintEx(printer); printer.Println();
        printer.Print("calculateProperties = "); (_CalculateProperties).PrintEx(printer); printer.Println();
        printer.Print("saveProperties = "); (_SaveProperties).PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    /// <summary>
    /// Runs the same Print logic into a SingleLinePrettyPrinter and returns its text, so any change
    /// to Print also changes this output.
    /// </summary>
    public override string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    /// <summary>
    /// Deserializes in exactly the order Write serializes: the path string first, then each
    /// endpoint in field order. Every endpoint is rebuilt with the same four serializer delegates
    /// the public constructor uses. The result goes through the private constructor, so its null
    /// checks apply to deserialized parts as well.
    /// </summary>
    public static CtxReadDelegate<Project> Read = (ctx, reader) => {
      var projectPath = reader.ReadString();
      // The static Read takes the context and reader plus the request and response delegates. An
      // endpoint rebuilt here therefore handles the same payload types as one built by the public
      // constructor.
      var loadOrUpdate = RdEndpoint<RdProjectLoadContext, RdProjectLoadResult>.Read(ctx, reader, RdProjectLoadContext.Read, RdProjectLoadContext.Write, RdProjectLoadResult.Read, RdProjectLoadResult.Write);
      var unload = RdEndpoint<RdVoid, RdVoid>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadVoid, Serializers.WriteVoid);
      var getItems = RdEndpoint<RdVoid, GetItemsResult>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, GetItemsResult.Read, GetItemsResult.Write);
      var getProjectFile = RdEndpoint<RdGetProjectFileContext, RdGetProjectFileResult>.Read(ctx, reader, RdGetProjectFileContext.Read, RdGetProjectFileContext.Write, RdGetProjectFileResult.Read, RdGetProjectFileResult.Write);
      var addImport = RdEndpoint<RdAddImportContext, RdVoid>.Read(ctx, reader, RdAddImportContext.Read, RdAddImportContext.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      var removeImport = RdEndpoint<RdProjectImportId, RdVoid>.Read(ctx, reader, RdProjectImportId.Read, RdProjectImportId.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      var addItem = RdEndpoint<RdAddItemContext, RdProjectItemId>.Read(ctx, reader, RdAddItemContext.Read, RdAddItemContext.Write, RdProjectItemId.Read, RdProjectItemId.Write);
      var updateItem = RdEndpoint<RdUpdateItemContext, RdProjectItemId>.Read(ctx, reader, RdUpdateItemContext.Read, RdUpdateItemContext.Write, RdProjectItemId.Read, RdProjectItemId.Write);
      var updateItemWithMetadata = RdEndpoint<RdUpdateItemWithMetadataContext, RdProjectItemId>.Read(ctx, reader, RdUpdateItemWithMetadataContext.Read, RdUpdateItemWithMetadataContext.Write, RdProjectItemId.Read, RdProjectItemId.Write);
      var removeItem = RdEndpoint<RdRemoveItemContext, RdVoid>.Read(ctx, reader, RdRemoveItemContext.Read, RdRemoveItemContext.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      var ensureIncluded = RdEndpoint<RdProjectItemId, RdVoid>.Read(ctx, reader, RdProjectItemId.Read, RdProjectItemId.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      var ensureExcluded = RdEndpoint<RdProjectItemId, RdVoid>.Read(ctx, reader, RdProjectItemId.Read, RdProjectItemId.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      var modifyConfigurations = RdEndpoint<RdModifyConfigurationsContext, RdVoid>.Read(ctx, reader, RdModifyConfigurationsContext.Read, RdModifyConfigurationsContext.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      var calculateProperties = RdEndpoint<RdCalculatePropertiesContext, RdCalculatePropertiesResult>.Read(ctx, reader, RdCalculatePropertiesContext.Read, RdCalculatePropertiesContext.Write, RdCalculatePropertiesResult.Read, RdCalculatePropertiesResult.Write);
      var saveProperties = RdEndpoint<RdSavePropertiesContext, RdVoid>.Read(ctx, reader, RdSavePropertiesContext.Read, RdSavePropertiesContext.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      // Arguments follow the private constructor's parameter order, which matches the read order
      // above. The two RdProjectItemId endpoints become ensureIncluded and ensureExcluded purely
      // by their position.
      return new Project(projectPath, loadOrUpdate, unload, getItems, getProjectFile, addImport, removeImport, addItem, updateItem, updateItemWithMetadata, removeItem, ensureIncluded, ensureExcluded, modifyConfigurations, calculateProperties, saveProperties);
    };

    /// <summary>
    /// Serializes the path and then every endpoint in the field order Read expects. It dereferences
    /// value directly, so it needs a non-null Project. It reads the private fields rather than the
    /// getters, which return the same objects.
    /// </summary>
    public static CtxWriteDelegate<Project> Write = (ctx, writer, value) => {
      // The path goes first as a plain string, matching reader.ReadString at the head of Read.
      writer.Write(value.ProjectPath);
      RdEndpoint<RdProjectLoadContext, RdProjectLoadResult>.Write(ctx, writer, value._LoadOrUpdate);
      RdEndpoint<RdVoid, RdVoid>.Write(ctx, writer, value._Unload);
      RdEndpoint<RdVoid, GetItemsResult>.Write(ctx, writer, value._GetItems);
      RdEndpoint<RdGetProjectFileContext, RdGetProjectFileResult>.Write(ctx, writer, value._GetProjectFile);
      RdEndpoint<RdAddImportContext, RdVoid>.Write(ctx, writer, value._AddImport);
      RdEndpoint<RdProjectImportId, RdVoid>.Write(ctx, writer, value._RemoveImport);
      RdEndpoint<RdAddItemContext, RdProjectItemId>.Write(ctx, writer, value._AddItem);
      RdEndpoint<RdUpdateItemContext, RdProjectItemId>.Write(ctx, writer, value._UpdateItem);
      RdEndpoint<RdUpdateItemWithMetadataContext, RdProjectItemId>.Write(ctx, writer, value._UpdateItemWithMetadata);
      RdEndpoint<RdRemoveItemContext, RdVoid>.Write(ctx, writer, value._RemoveItem);
      // Written after _RemoveItem and before _EnsureExcluded. Because the two share a type,
      // reordering these lines without changing Read would swap the endpoints on the reading side
      // instead of raising an error.
      RdEndpoint<RdProjectItemId, RdVoid>.Write(ctx, writer, value._EnsureIncluded);
      RdEndpoint<RdProjectItemId, RdVoid>.Write(ctx, writer, value._EnsureExcluded);
      RdEndpoint<RdModifyConfigurationsContext, RdVoid>.Write(ctx, writer, value._ModifyConfigurations);
      RdEndpoint<RdCalculatePropertiesContext, RdCalculatePropertiesResult>.Write(ctx, writer, value._CalculateProperties);
      // Last value written. Anything added to the model has to take the same position here, in
      // Read after saveProperties, and in the private constructor's parameter list.
      RdEndpoint<RdSavePropertiesContext, RdVoid>.Write(ctx, writer, value._SaveProperties);
    };
  }
}
