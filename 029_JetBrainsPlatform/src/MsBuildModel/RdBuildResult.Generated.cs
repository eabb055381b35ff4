/*
 * Holds the outcome of one build: a success flag, an optional error message, optional copy-task
 * global properties, and four lists of project items, build events, output messages and copy-task
 * results. The setters are private, but the lists stay mutable and are shared with whoever passed
 * them in. The constructor rejects null lists. Equals, GetHashCode and Print all walk the same
 * seven fields in the same order. The static Read and Write delegates encode those fields in a
 * fixed sequence, and Read rebuilds the object through the public constructor, so decoded data
 * passes the same null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Platform;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.Platform.MsBuildModel {
//---------------- model --------------

public class RdBuildResult : IPrintable, IEquatable<RdBuildResult> {
  [NotNull] public bool Succeeded
  {
    get;private set;
  }

  /// <summary>
  /// May be null: the constructor does not check it, and the serializer reads and writes it through
  /// the nullable wrapper.
  /// </summary>
  [CanBeNull] public string ErrorMessage
  {
    get;private set;
  }

  /// <summary>
  /// Also allowed to be null, and handled by the nullable wrapper in Read and Write; Print and
  /// GetHashCode must tolerate that.
  /// </summary>
  [CanBeNull] public RdCopyTaskGlobalProperties CopyTaskGlobalProperties
  {
    get;private set;
  }

  /// <summary>
  /// The constructor stores the caller's list reference without copying it, so later edits to that
  /// list show up here and change what Equals and GetHashCode return.
  /// </summary>
  [NotNull] public List<RdBuildProjectItem> ProjectItems
  {
    get;private set;
  }

  [NotNull] public List<RdBuildEvent> Events
  {
    get;private set;
  }

  [NotNull] public List<RdBuildOutputEvent> OutputMessages
  {
    get;private set;
  }

  [NotNull] public List<RdCopyTaskResult> CopyTaskResults
  {
    get;private set;
  }
  public RdBuildResult (
    bool succeeded,
    string errorMessage,
    RdCopyTaskGlobalProperties copyTaskGlobalProperties,
    List<RdBuildProjectItem> projectItems,
    List<RdBuildEvent> events,
    List<RdBuildOutputEvent> outputMessages,
    List<RdCopyTaskResult> copyTaskResults
    ) {
    // Only the four lists are checked, and each failure names its parameter; this also guards
    // objects built by Read.
    if (projectItems == null) throw new System.ArgumentNullException("projectItems");
    if (events == null) throw new System.ArgumentNullException("events");
    if (outputMessages == null) throw new System.ArgumentNullException("outputMessages");
    if (copyTaskResults == null) throw new System.ArgumentNullException("copyTaskResults");
    Succeeded = succeeded;
    ErrorMessage = errorMessage;
    CopyTaskGlobalProperties = copyTaskGlobalProperties;
    ProjectItems = projectItems;
    Events = events;
    OutputMessages = outputMessages;
    CopyTaskResults = copyTaskResults;
  }

  public override bool Equals(object obj) {
    if (obj == null) return false;
    if (ReferenceEquals(this, obj)) return true;
    // The exact runtime types are compared, so an instance of a derived class never equals a base
    // instance, even when every field matches.
    if (!Equals(obj.GetType(), GetType())) return false;
    return Equals((RdBuildResult) obj);
  }

  public bool Equals(RdBuildResult other) {
    if (other == null) return false;
    if (ReferenceEquals(this, other)) return true;
    // SequenceEqual compares lists element by element in order, so [a, b] and [b, a] differ, while
    // two empty lists are equal.
    return 
      Succeeded == other.Succeeded && 
      Equals(ErrorMessage, other.ErrorMessage) && 
      Equals(CopyTaskGlobalProperties, other.CopyTaskGlobalProperties) && 
      ProjectItems.SequenceEqual(other.ProjectItems) && 
      Events.SequenceEqual(other.Events) && 
      OutputMessages.SequenceEqual(other.OutputMessages) && 
      CopyTaskResults.SequenceEqual(other.CopyTaskResults);
  }

  public override int GetHashCode() {
    // Unchecked lets the repeated multiply-by-31 wrap around instead of throwing when the code is
    // built in a checked context.
    unchecked {
      int __r = 0;
      // Example: Succeeded true hashes to 1, giving 1; a null ErrorMessage then gives 1*31+0 = 31.
      // Every later field is multiplied in again, so field order matters to the result.
      __r = __r*31 + Succeeded.GetHashCode();
      __r = __r*31 + (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
      __r = __r*31 + (CopyTaskGlobalProperties != null ? CopyTaskGlobalProperties.GetHashCode() : 0);
      __r = __r*31 + CollectionUtil.GetHashCode<RdBuildProjectItem>(ProjectItems);
      __r = __r*31 + CollectionUtil.GetHashCode<RdBuildEvent>(Events);
      __r = __r*31 + CollectionUtil.GetHashCode<RdBuildOutputEvent>(OutputMessages);
      __r = __r*31 + CollectionUtil.GetHashCode<RdCopyTaskResult>(CopyTaskResults);
      return __r;
    }
  }

  public void Print(PrettyPrinter printer) {
    printer.Println("RdBuildResult (");
    // The cookie is disposed at the end of the using block, so the indentation is restored before
    // the closing parenthesis.
    using(printer.IndentCookie())
    {
      printer.Print("succeeded = "); Succeeded.PrintEx(printer); printer.Println();
      printer.Print("errorMessage = "); ErrorMessage.PrintEx(printer); printer.Println();
      printer.Print("copyTaskGlobalProperties = "); CopyTaskGlobalProperties.PrintEx(printer); printer.Println();
      printer.Print("projectItems = "); ProjectItems.PrintEx(printer); printer.Println();
      printer.Print("events = "); Events.PrintEx(printer); printer.Println();
      printer.Print("outputMessages = "); OutputMessages.PrintEx(printer); printer.Println();
      printer.Print("copyTaskResults = "); CopyTaskResults.PrintEx(printer); printer.Println();
    }
    printer.Print(")");
  }

  /// <summary>
  /// Reuses Print, so the text follows the same field order and labels.
  /// </summary>
  public override string ToString() {
    var printer = new SingleLinePrettyPrinter();
    Print(printer);
    return printer.ToString();
  }



  //---------------- serializer -------------

  public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass<string>(Serializers.ReadString);
  public static CtxReadDelegate<RdCopyTaskGlobalProperties> ReadRdCopyTaskGlobalPropertiesNullable = SerializersEx.NullableClass<RdCopyTaskGlobalProperties>(RdCopyTaskGlobalProperties.Read);
  public static CtxReadDelegate<List<RdBuildProjectItem>> ReadRdBuildProjectItemList = SerializersEx.List<RdBuildProjectItem>(RdBuildProjectItem.Read);
  public static CtxReadDelegate<List<RdBuildEvent>> ReadRdBuildEventList = SerializersEx.List<RdBuildEvent>(RdBuildEvent.Read);
  public static CtxReadDelegate<List<RdBuildOutputEvent>> ReadRdBuildOutputEventList = SerializersEx.List<RdBuildOutputEvent>(RdBuildOutputEvent.Read);
  public static CtxReadDelegate<List<RdCopyTaskResult>> ReadRdCopyTaskResultList = SerializersEx.List<RdCopyTaskResult>(RdCopyTaskResult.Read);
  /// <summary>
  /// Fields are consumed in exactly the order Write emits them. Reordering one side without the
  /// other misreads every field after the change.
  /// </summary>
  public static CtxReadDelegate<RdBuildResult> Read = (ctx, reader) => {
    var succeeded = reader.ReadBool();
    var errorMessage = ReadStringNullable(ctx, reader);
    var copyTaskGlobalProperties = ReadRdCopyTaskGlobalPropertiesNullable(ctx, reader);
    var projectItems = ReadRdBuildProjectItemList(ctx, reader);
    var events = ReadRdBuildEventList(ctx, reader);
    var outputMessages = ReadRdBuildOutputEventList(ctx, reader);
    var copyTaskResults = ReadRdCopyTaskResultList(ctx, reader);
    return new RdBuildResult(succeeded, errorMessage, copyTaskGlobalProperties, projectItems, events, outputMessages, copyTaskResults);
  };
  public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass<string>(Serializers.WriteString);
  public static CtxWriteDelegate<RdCopyTaskGlobalProperties> WriteRdCopyTaskGlobalPropertiesNullable = SerializersEx.NullableClass<RdCopyTaskGlobalProperties>(RdCopyTaskGlobalProperties.Write);
  public static CtxWriteDelegate<List<RdBuildProjectItem>> WriteRdBuildProjectItemList = SerializersEx.List<RdBuildProjectItem>(RdBuildProjectItem.Write);
  public static CtxWriteDelegate<List<RdBuildEvent>> WriteRdBuildEventList = SerializersEx.List<RdBuildEvent>(RdBuildEvent.Write);
  public static CtxWriteDelegate<List<RdBuildOutputEvent>> WriteRdBuildOutputEventList = SerializersEx.List<RdBuildOutputEvent>(RdBuildOutputEvent.Write);
  public static CtxWriteDelegate<List<RdCopyTaskResult>> WriteRdCopyTaskResultList = SerializersEx.List<RdCopyTaskResult>(RdCopyTaskResult.Write);
  /// <summary>
  /// The value must be non-null, because Succeeded is dereferenced before anything else is written.
  /// </summary>
  public static CtxWriteDelegate<RdBuildResult> Write = (ctx, writer, value) => {
    writer.Write(value.Succeeded);
    WriteStringNullable(ctx, writer, value.ErrorMessage);
    WriteRdCopyTaskGlobalPropertiesNullable(ctx, writer, value.CopyTaskGlobalProperties);
    WriteRdBuildProjectItemList(ctx, writer, value.ProjectItems);
    WriteRdBuildEventList(ctx, writer, value.Events);
    WriteRdBuildOutputEventList(ctx, writer, value.OutputMessages);
    WriteRdCopyTaskResultList(ctx, writer, value.CopyTaskResults);
  };
}
}
