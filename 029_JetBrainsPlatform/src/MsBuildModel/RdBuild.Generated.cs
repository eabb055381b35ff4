/*
 * Defines immutable value records for the build model, each carrying constructor null checks,
 * field-by-field equality and hashing, indented printing, and a pair of static read and write
 * delegates for the wire format. Writing goes from an outer record down to its nested pieces:
 * RdProjectLoadResult writes its project list and two nullable parts, RdProjectItem writes its id,
 * include string and metadata list, and RdProjectImport writes its RdProjectImportId first.
 * Reading repeats the same order and ends in each constructor, so the checks apply to decoded data
 * as well. The Read and Write bodies of a type must list fields in the same order, since neither
 * side writes names or tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Values;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel
{
	/// <summary>
	/// An import record made of an id, a project path and a label. All three are required and
	/// cannot be changed after construction.
	/// </summary>
	public class RdProjectImport : IPrintable, IEquatable<RdProjectImport>
	{
	  public RdProjectImportId Id {get; private set;}
	  public string ProjectPath {get; private set;}
	  public string Label {get; private set;}
	  /// <summary>
	  /// Null arguments throw ArgumentNullException. That lets Equals, GetHashCode and Print use
	  /// every field without null checks.
	  /// </summary>
	  public RdProjectImport(RdProjectImportId id, string projectPath, string label)
	  {
	  	if (id == null) throw new ArgumentNullException("id");
	  	if (projectPath == null) throw new ArgumentNullException("projectPath");
	  	if (label == null) throw new ArgumentNullException("label");
	  	Id = id;
	  	ProjectPath = projectPath;
	  	Label = label;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	// Exact runtime type match, so an instance of a derived type never equals a base instance
	  	// even when the fields match.
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectImport) obj);
	  }
	  
	  public bool Equals(RdProjectImport other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	// Strings are compared with ==, which is ordinal and case-sensitive. The id is compared
	  	// with its own Equals, so two separate RdProjectImportId objects with the same Project
	  	// string count as equal.
	  	return 
	  		Equals(Id, other.Id) && 
	  		ProjectPath == other.ProjectPath && 
	  		Label == other.Label;
	  }
	  
	  /// <summary>
	  /// Must use the same fields as Equals, or equal objects could land in different hash buckets.
	  /// A field added to one method must be added to the other.
	  /// </summary>
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		// Each step multiplies by 31 and adds the next field's hash. With field hashes 1, 2
	  		// and 3 the result is (0*31+1)=1, then 1*31+2=33, then 33*31+3=1026. unchecked lets
	  		// large values wrap around instead of throwing.
	  		hash = hash * 31 + Id.GetHashCode();
	  		hash = hash * 31 + ProjectPath.GetHashCode();
	  		hash = hash * 31 + Label.GetHashCode();
	  		return hash;
	  	}
	  }
	  
	  /// <summary>
	  /// Prints the type name, then each field as "name = value" on its own line, then a closing
	  /// parenthesis.
	  /// </summary>
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectImport (");
	  	// The indent is undone when the using block disposes the cookie, so the closing ")" prints
	  	// at the outer level even if a field's PrintEx throws.
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("id = "); Id.PrintEx(printer); printer.Println();
	  		printer.Print("projectPath = "); ProjectPath.PrintEx(printer); printer.Println();
	  		printer.Print("label = "); Label.PrintEx(printer); printer.Println();
	  	}
	  	printer.Print(")");
	  }
	  
	  /// <summary>
	  /// Sends the same Print output through a SingleLinePrettyPrinter, so the text tracks any
	  /// change to Print.
	  /// </summary>
	  public override string ToString()
	  {
	  	var printer = new SingleLinePrettyPrinter();
	  	Print(printer);
	  	return printer.ToString();
	  }
	  
	  /// <summary>
	  /// Order on the wire is id, path, label, matching Write below. Decoded values go through the
	  /// constructor, so its null checks apply to data read from the stream.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectImport> Read = (ctx, reader) =>
	  {
	    var id = RdProjectImportId.Read(ctx, reader);
	    var projectPath = reader.ReadString();
	    var label = reader.ReadString();
	    return new RdProjectImport(id, projectPath, label);
	  };
	  
	  /// <summary>
	  /// Writes only values; no names or lengths for the record itself. Changing this order without
	  /// changing Read would make the reader assign fields from the wrong position.
	  /// </summary>
	  public static CtxWriteDelegate<RdProjectImport> Write = (ctx, writer, value) =>
	  {
	    RdProjectImportId.Write(ctx, writer, value.Id);
	    writer.Write(value.ProjectPath);
	    writer.Write(value.Label);
	  };
	}
	
	/// <summary>
	/// A one-field key that wraps the project string. Its Equals and GetHashCode compare that
	/// string alone.
	/// </summary>
	public class RdProjectImportId : IPrintable, IEquatable<RdProjectImportId>
	{
	  public string Project {get; private set;}
	  public RdProjectImportId(string project)
	  {
	  	if (project == null) throw new ArgumentNullException("project");
	  	Project = project;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectImportId) obj);
	  }
	  
	  /// <summary>
	  /// Ordinal string comparison. Paths that differ only in case or separators count as different
	  /// ids.
	  /// </summary>
	  public bool Equals(RdProjectImportId other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	return 
	  		Project == other.Project;
	  }
	  
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + Project.GetHashCode();
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectImportId (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("project = "); Project.PrintEx(printer); printer.Println();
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
	  /// One string makes up the whole wire form, with no prefix. It must stay in step with Write
	  /// below.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectImportId> Read = (ctx, reader) =>
	  {
	    var project = reader.ReadString();
	    return new RdProjectImportId(project);
	  };
	  
	  public static CtxWriteDelegate<RdProjectImportId> Write = (ctx, writer, value) =>
	  {
	    writer.Write(value.Project);
	  };
	}
	
	/// <summary>
	/// An item keyed by an id, with its evaluated include string. The metadata list is handed to
	/// the RdItemWithMetadata base constructor and is reached through the Metadata property.
	/// </summary>
	public class RdProjectItem : RdItemWithMetadata
	{
	  public RdProjectItemId Id {get; private set;}
	  public string EvaluatedInclude {get; private set;}
	  /// <summary>
	  /// Only id and evaluatedInclude are null-checked here. The metadata argument goes straight to
	  /// the base constructor.
	  /// </summary>
	  public RdProjectItem(RdProjectItemId id, string evaluatedInclude, List<RdProjectMetadata> metadata) : base (metadata)
	  {
	  	if (id == null) throw new ArgumentNullException("id");
	  	if (evaluatedInclude == null) throw new ArgumentNullException("evaluatedInclude");
	  	Id = id;
	  	EvaluatedInclude = evaluatedInclude;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectItem) obj);
	  }
	  
	  public bool Equals(RdProjectItem other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	// SequenceEqual compares metadata in order, element by element, using
	  	// RdProjectMetadata.Equals. The same entries in a different order make two items unequal.
	  	return 
	  		Equals(Id, other.Id) && 
	  		EvaluatedInclude == other.EvaluatedInclude && 
	  		Metadata.SequenceEqual(other.Metadata);
	  }
	  
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + Id.GetHashCode();
	  		hash = hash * 31 + EvaluatedInclude.GetHashCode();
	  		// The metadata list is folded in as one value through CollectionUtil, in the same
	  		// 31-multiplier chain as the scalar fields.
	  		hash = hash * 31 + CollectionUtil.GetHashCode<RdProjectMetadata>(Metadata);
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectItem (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("id = "); Id.PrintEx(printer); printer.Println();
	  		printer.Print("evaluatedInclude = "); EvaluatedInclude.PrintEx(printer); printer.Println();
	  		printer.Print("metadata = "); Metadata.PrintEx(printer); printer.Println();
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
	  /// Built once, when the class is initialized, from the value RdProjectMetadata.Read holds at
	  /// that moment. Assigning a new delegate to that field later does not change this list
	  /// reader.
	  /// </summary>
	  public static CtxReadDelegate<List<RdProjectMetadata>> ReadRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Read);
	  
	  /// <summary>
	  /// Layout is polymorphic id, then include string, then metadata list. The list reader
	  /// consumes however many elements the list serializer wrote.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectItem> Read = (ctx, reader) =>
	  {
	    var id = RdProjectItemId.Read(ctx, reader);
	    var evaluatedInclude = reader.ReadString();
	    var metadata = ReadRdProjectMetadataList(ctx, reader);
	    return new RdProjectItem(id, evaluatedInclude, metadata);
	  };
	  
	  public static CtxWriteDelegate<List<RdProjectMetadata>> WriteRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Write);
	  
	  /// <summary>
	  /// Mirrors Read field for field. The id goes through the polymorphic writer, so the concrete
	  /// subtype of Id is handled by Polymorphic&lt;RdProjectItemId&gt;, not here.
	  /// </summary>
	  public static CtxWriteDelegate<RdProjectItem> Write = (ctx, writer, value) =>
	  {
	    RdProjectItemId.Write(ctx, writer, value.Id);
	    writer.Write(value.EvaluatedInclude);
	    WriteRdProjectMetadataList(ctx, writer, value.Metadata);
	  };
	}
	
	/// <summary>
	/// Item-type-level metadata: a required item type string plus the same metadata list shape as
	/// RdProjectItem. It has no id.
	/// </summary>
	public class RdProjectItemDefinition : RdItemWithMetadata
	{
	  public string ItemType {get; private set;}
	  public RdProjectItemDefinition(string itemType, List<RdProjectMetadata> metadata) : base (metadata)
	  {
	  	if (itemType == null) throw new ArgumentNullException("itemType");
	  	ItemType = itemType;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectItemDefinition) obj);
	  }
	  
	  public bool Equals(RdProjectItemDefinition other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	// Item type is compared by ordinal ==. Metadata must match in order, just as in
	  	// RdProjectItem.
	  	return 
	  		ItemType == other.ItemType && 
	  		Metadata.SequenceEqual(other.Metadata);
	  }
	  
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + ItemType.GetHashCode();
	  		hash = hash * 31 + CollectionUtil.GetHashCode<RdProjectMetadata>(Metadata);
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectItemDefinition (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("itemType = "); ItemType.PrintEx(printer); printer.Println();
	  		printer.Print("metadata = "); Metadata.PrintEx(printer); printer.Println();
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
	  /// Separate static copies of the metadata list delegates, built the same way as in
	  /// RdProjectItem and captured when this class is initialized.
	  /// </summary>
	  public static CtxReadDelegate<List<RdProjectMetadata>> ReadRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Read);
	  
	  public static CtxReadDelegate<RdProjectItemDefinition> Read = (ctx, reader) =>
	  {
	    var itemType = reader.ReadString();
	    var metadata = ReadRdProjectMetadataList(ctx, reader);
	    return new RdProjectItemDefinition(itemType, metadata);
	  };
	  
	  public static CtxWriteDelegate<List<RdProjectMetadata>> WriteRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Write);
	  
	  public static CtxWriteDelegate<RdProjectItemDefinition> Write = (ctx, writer, value) =>
	  {
	    writer.Write(value.ItemType);
	    WriteRdProjectMetadataList(ctx, writer, value.Metadata);
	  };
	}
	
	/// <summary>
	/// Abstract base for item ids. It holds only a required item type string and defines no
	/// equality or printing of its own.
	/// </summary>
	public abstract class RdProjectItemId
	{
	  public string ItemType {get; private set;}
	  protected RdProjectItemId(string itemType)
	  {
	  	if (itemType == null) throw new ArgumentNullException("itemType");
	  	ItemType = itemType;
	  }
	  
	  /// <summary>
	  /// Read and Write are taken from Polymorphic&lt;RdProjectItemId&gt; instead of being written
	  /// field by field. This base class therefore defines no wire layout itself.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectItemId> Read = Polymorphic<RdProjectItemId>.Read;
	  
	  public static CtxWriteDelegate<RdProjectItemId> Write = Polymorphic<RdProjectItemId>.Write;
	}
	
	/// <summary>
	/// Input for a load: a list of input properties and a list of target names. Both lists are
	/// required, but an empty list is accepted.
	/// </summary>
	public class RdProjectLoadContext : IPrintable, IEquatable<RdProjectLoadContext>
	{
	  public List<RdInputProperty> Properties {get; private set;}
	  public List<string> Targets {get; private set;}
	  public RdProjectLoadContext(List<RdInputProperty> properties, List<string> targets)
	  {
	  	if (properties == null) throw new ArgumentNullException("properties");
	  	if (targets == null) throw new ArgumentNullException("targets");
	  	Properties = properties;
	  	Targets = targets;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectLoadContext) obj);
	  }
	  
	  public bool Equals(RdProjectLoadContext other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	// Both lists are compared in order. Targets ["Build", "Pack"] and ["Pack", "Build"] are
	  	// not equal, and their hashes may differ too.
	  	return 
	  		Properties.SequenceEqual(other.Properties) && 
	  		Targets.SequenceEqual(other.Targets);
	  }
	  
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + CollectionUtil.GetHashCode<RdInputProperty>(Properties);
	  		hash = hash * 31 + CollectionUtil.GetHashCode<string>(Targets);
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectLoadContext (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
	  		printer.Print("targets = "); Targets.PrintEx(printer); printer.Println();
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
	  /// Property list reader built from RdInputProperty.Read when this class initializes.
	  /// </summary>
	  public static CtxReadDelegate<List<RdInputProperty>> ReadRdInputPropertyList = SerializersEx.List(RdInputProperty.Read);
	  /// <summary>
	  /// Reads a list of strings using the standard string serializer for each element.
	  /// </summary>
	  public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List(Serializers.ReadString);
	  
	  /// <summary>
	  /// Properties are read before targets. Write keeps the same order.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectLoadContext> Read = (ctx, reader) =>
	  {
	    var properties = ReadRdInputPropertyList(ctx, reader);
	    var targets = ReadStringList(ctx, reader);
	    return new RdProjectLoadContext(properties, targets);
	  };
	  
	  public static CtxWriteDelegate<List<RdInputProperty>> WriteRdInputPropertyList = SerializersEx.List(RdInputProperty.Write);
	  public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List(Serializers.WriteString);
	  
	  public static CtxWriteDelegate<RdProjectLoadContext> Write = (ctx, writer, value) =>
	  {
	    WriteRdInputPropertyList(ctx, writer, value.Properties);
	    WriteStringList(ctx, writer, value.Targets);
	  };
	}
	
	/// <summary>
	/// Outcome of a load. The project list is required, while the description and the fatal error
	/// are optional and may be null.
	/// </summary>
	public class RdProjectLoadResult : IPrintable, IEquatable<RdProjectLoadResult>
	{
	  public List<RdProject> Projects {get; private set;}
	  public RdProjectDescription ProjectDescription {get; private set;}
	  public RdLoadError FatalError {get; private set;}
	  /// <summary>
	  /// Only projects is null-checked. Null is a legal value for projectDescription and
	  /// fatalError, and the serializer and hash code handle it explicitly.
	  /// </summary>
	  public RdProjectLoadResult(List<RdProject> projects, RdProjectDescription projectDescription, RdLoadError fatalError)
	  {
	  	if (projects == null) throw new ArgumentNullException("projects");
	  	Projects = projects;
	  	ProjectDescription = projectDescription;
	  	FatalError = fatalError;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectLoadResult) obj);
	  }
	  
	  public bool Equals(RdProjectLoadResult other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	// The static object.Equals used for the two optional fields returns true when both are
	  	// null and false when only one is. Only the list needs its own comparison.
	  	return 
	  		Projects.SequenceEqual(other.Projects) && 
	  		Equals(ProjectDescription, other.ProjectDescription) && 
	  		Equals(FatalError, other.FatalError);
	  }
	  
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + CollectionUtil.GetHashCode<RdProject>(Projects);
	  		// A null part adds 0 to the hash. With a null description and a null error, the result
	  		// is (listHash*31 + 0)*31 + 0 = listHash*961, wrapped by unchecked.
	  		hash = hash * 31 + (ProjectDescription != null ? ProjectDescription.GetHashCode() : 0);
	  		hash = hash * 31 + (FatalError != null ? FatalError.GetHashCode() : 0);
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectLoadResult (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("projects = "); Projects.PrintEx(printer); printer.Println();
	  		printer.Print("projectDescription = "); ProjectDescription.PrintEx(printer); printer.Println();
	  		printer.Print("fatalError = "); FatalError.PrintEx(printer); printer.Println();
	  	}
	  	printer.Print(")");
	  }
	  
	  public override string ToString()
	  {
	  	var printer = new SingleLinePrettyPrinter();
	  	Print(printer);
	  	return printer.ToString();
	  }
	  
	  public static CtxReadDelegate<List<RdProject>> ReadRdProjectList = SerializersEx.List(RdProject.Read);
	  /// <summary>
	  /// NullableClass wraps the plain reader so that a null value written on the other side reads
	  /// back as null instead of failing in the constructor.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectDescription> ReadRdProjectDescriptionNullable = SerializersEx.NullableClass(RdProjectDescription.Read);
	  public static CtxReadDelegate<RdLoadError> ReadRdLoadErrorNullable = SerializersEx.NullableClass(RdLoadError.Read);
	  
	  /// <summary>
	  /// Order is project list, optional description, optional error. Each optional part is read
	  /// through its nullable wrapper.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectLoadResult> Read = (ctx, reader) =>
	  {
	    var projects = ReadRdProjectList(ctx, reader);
	    var projectDescription = ReadRdProjectDescriptionNullable(ctx, reader);
	    var fatalError = ReadRdLoadErrorNullable(ctx, reader);
	    return new RdProjectLoadResult(projects, projectDescription, fatalError);
	  };
	  
	  public static CtxWriteDelegate<List<RdProject>> WriteRdProjectList = SerializersEx.List(RdProject.Write);
	  public static CtxWriteDelegate<RdProjectDescription> WriteRdProjectDescriptionNullable = SerializersEx.NullableClass(RdProjectDescription.Write);
	  public static CtxWriteDelegate<RdLoadError> WriteRdLoadErrorNullable = SerializersEx.NullableClass(RdLoadError.Write);
	  
	  /// <summary>
	  /// The nullable writers must pair with the nullable readers above. A plain writer on one side
	  /// would shift every field that follows.
	  /// </summary>
	  public static CtxWriteDelegate<RdProjectLoadResult> Write = (ctx, writer, value) =>
	  {
	    WriteRdProjectList(ctx, writer, value.Projects);
	    WriteRdProjectDescriptionNullable(ctx, writer, value.ProjectDescription);
	    WriteRdLoadErrorNullable(ctx, writer, value.FatalError);
	  };
	}
	
	/// <summary>
	/// A single name and value pair with an IsImported flag. Name and value cannot be null; the
	/// flag is a plain bool.
	/// </summary>
	public class RdProjectMetadata : IPrintable, IEquatable<RdProjectMetadata>
	{
	  public string Name {get; private set;}
	  public string EvaluatedValue {get; private set;}
	  public bool IsImported {get; private set;}
	  public RdProjectMetadata(string name, string evaluatedValue, bool isImported)
	  {
	  	if (name == null) throw new ArgumentNullException("name");
	  	if (evaluatedValue == null) throw new ArgumentNullException("evaluatedValue");
	  	Name = name;
	  	EvaluatedValue = evaluatedValue;
	  	IsImported = isImported;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectMetadata) obj);
	  }
	  
	  public bool Equals(RdProjectMetadata other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	return 
	  		Name == other.Name && 
	  		EvaluatedValue == other.EvaluatedValue && 
	  		IsImported == other.IsImported;
	  }
	  
	  /// <summary>
	  /// The bool hash takes part in the chain. Two entries with the same name and value but
	  /// different IsImported values are unequal and usually hash differently.
	  /// </summary>
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + Name.GetHashCode();
	  		hash = hash * 31 + EvaluatedValue.GetHashCode();
	  		hash = hash * 31 + IsImported.GetHashCode();
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectMetadata (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("name = "); Name.PrintEx(printer); printer.Println();
	  		printer.Print("evaluatedValue = "); EvaluatedValue.PrintEx(printer); printer.Println();
	  		printer.Print("isImported = "); IsImported.PrintEx(printer); printer.Println();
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
	  /// Two strings, then a bool, in the same order as Write.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectMetadata> Read = (ctx, reader) =>
	  {
	    var name = reader.ReadString();
	    var evaluatedValue = reader.ReadString();
	    var isImported = reader.ReadBool();
	    return new RdProjectMetadata(name, evaluatedValue, isImported);
	  };
	  
	  public static CtxWriteDelegate<RdProjectMetadata> Write = (ctx, writer, value) =>
	  {
	    writer.Write(value.Name);
	    writer.Write(value.EvaluatedValue);
	    writer.Write(value.IsImported);
	  };
	}
	
	/// <summary>
	/// Same shape and rules as RdProjectMetadata: required name and value, a flag, ordinal
	/// comparison. It is a separate type, so it never equals a metadata entry with the same fields.
	/// </summary>
	public class RdProjectProperty : IPrintable, IEquatable<RdProjectProperty>
	{
	  public string Name {get; private set;}
	  public string EvaluatedValue {get; private set;}
	  public bool IsImported {get; private set;}
	  public RdProjectProperty(string name, string evaluatedValue, bool isImported)
	  {
	  	if (name == null) throw new ArgumentNullException("name");
	  	if (evaluatedValue == null) throw new ArgumentNullException("evaluatedValue");
	  	Name = name;
	  	EvaluatedValue = evaluatedValue;
	  	IsImported = isImported;
	  }
	  
	  public override bool Equals(object obj)
	  {
	  	if (obj == null) return false;
	  	if (ReferenceEquals(this, obj)) return true;
	  	if (obj.GetType() != GetType()) return false;
	  	return Equals((RdProjectProperty) obj);
	  }
	  
	  /// <summary>
	  /// All three fields must match. Name comparison is ordinal, so property names that differ
	  /// only in case are unequal.
	  /// </summary>
	  public bool Equals(RdProjectProperty other)
	  {
	  	if (other == null) return false;
	  	if (ReferenceEquals(this, other)) return true;
	  	
	  	return 
	  		Name == other.Name && 
	  		EvaluatedValue == other.EvaluatedValue && 
	  		IsImported == other.IsImported;
	  }
	  
	  public override int GetHashCode()
	  {
	  	unchecked
	  	{
	  		var hash = 0;
	  		
	  		hash = hash * 31 + Name.GetHashCode();
	  		hash = hash * 31 + EvaluatedValue.GetHashCode();
	  		hash = hash * 31 + IsImported.GetHashCode();
	  		return hash;
	  	}
	  }
	  
	  public void Print(PrettyPrinter printer)
	  {
	  	printer.Println("RdProjectProperty (");
	  	using (printer.IndentCookie())
	  	{
	  		printer.Print("name = "); Name.PrintEx(printer); printer.Println();
	  		printer.Print("evaluatedValue = "); EvaluatedValue.PrintEx(printer); printer.Println();
	  		printer.Print("isImported = "); IsImported.PrintEx(printer); printer.Println();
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
	  /// Name, then evaluated value, then the flag. Any change must be made in Write as well.
	  /// </summary>
	  public static CtxReadDelegate<RdProjectProperty> Read = (ctx, reader) =>
	  {
	    var name = reader.ReadString();
	    var evaluatedValue = reader.ReadString();
	    var isImported = reader.ReadBool();
	    return new RdProjectProperty(name, evaluatedValue, isImported);
	  };
	  
	  /// <summary>
	  /// Mirrors Read exactly; the two delegates define this record's wire format.
	  /// </summary>
	  public static CtxWriteDelegate<RdProjectProperty> Write = (ctx, writer, value) =>
	  {
	    writer.Write(value.Name);
	    writer.Write(value.EvaluatedValue);
	    writer.Write(value.IsImported);
	  };
	}
}
