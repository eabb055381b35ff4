/*
 * Holds the evaluated contents of a project as eight lists: properties, items, item definitions,
 * wildcard items, imports, target errors, target warnings and target results. It is an
 * immutable-looking value type over mutable lists. The constructor rejects null lists, and
 * equality and hashing walk every list in order. Print and ToString render the same fields in the
 * same order. The static Read and Write delegates move an instance across the wire by reading or
 * writing each list in a fixed sequence, so the two must stay aligned field for field.
 */
using System;
using System.Linq;
using System.Collections.Generic;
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
  public class RdProject : IPrintable, IEquatable<RdProject>
  {
    //fields
    public List<RdProjectProperty> Properties {get; private set;}
    public List<RdProjectItem> Items {get; private set;}
    public List<RdProjectItemDefinition> ItemDefinitions {get; private set;}
    public List<RdProjectWildcardItem> WildcardItems {get; private set;}
    public List<RdProjectImport> Imports {get; private set;}
    /// <summary>
    /// Errors and warnings share the RdLoadError element type, so only the property they sit in
    /// tells them apart.
    /// </summary>
    public List<RdLoadError> TargetErrors {get; private set;}
    public List<RdLoadError> TargetWarnings {get; private set;}
    public List<RdTargetResult> TargetResults {get; private set;}
    //methods
    public RdProject(List<RdProjectProperty> properties, List<RdProjectItem> items, List<RdProjectItemDefinition> itemDefinitions, List<RdProjectWildcardItem> wildcardItems, List<RdProjectImport> imports, List<RdLoadError> targetErrors, List<RdLoadError> targetWarnings, List<RdTargetResult> targetResults)
    {
      // Every list is required: a null argument throws before any property is set, so no
      // half-built instance escapes. An empty list is accepted.
      if (properties == null) throw new ArgumentNullException("properties");
      if (items == null) throw new ArgumentNullException("items");
      if (itemDefinitions == null) throw new ArgumentNullException("itemDefinitions");
      if (wildcardItems == null) throw new ArgumentNullException("wildcardItems");
      if (imports == null) throw new ArgumentNullException("imports");
      if (targetErrors == null) throw new ArgumentNullException("targetErrors");
      if (targetWarnings == null) throw new ArgumentNullException("targetWarnings");
      if (targetResults == null) throw new ArgumentNullException("targetResults");
      // The caller's list instances are kept as they are, so later changes made through either
      // reference are visible here and can change what Equals returns.
      Properties = properties;
      Items = items;
      ItemDefinitions = itemDefinitions;
      WildcardItems = wildcardItems;
      Imports = imports;
      TargetErrors = targetErrors;
      TargetWarnings = targetWarnings;
      TargetResults = targetResults;
    }
    
    
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // The exact runtime type must match, so an instance of a derived type is never equal to a
      // plain RdProject through this overload.
      if (other.GetType() != GetType()) return false;
      return Equals((RdProject)other);
    }
    
    public bool Equals(RdProject other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual is order-sensitive and compares each pair with the element type's Equals.
      // The chain stops at the first list that differs, so [a, b] and [b, a] are unequal.
      return  Properties.SequenceEqual(other.Properties)
        && Items.SequenceEqual(other.Items)
        && ItemDefinitions.SequenceEqual(other.ItemDefinitions)
        && WildcardItems.SequenceEqual(other.WildcardItems)
        && Imports.SequenceEqual(other.Imports)
        && TargetErrors.SequenceEqual(other.TargetErrors)
        && TargetWarnings.SequenceEqual(other.TargetWarnings)
        && TargetResults.SequenceEqual(other.TargetResults);
    }
    
    public override int GetHashCode()
    {
      // Overflow from the repeated multiply-by-31 wraps around instead of throwing.
      unchecked
      {
        int __r = 0;
        // Each step folds one list's hash into the running total. For example, list hashes of 2
        // and then 3 give 0*31+2 = 2, then 2*31+3 = 65, and the remaining six lists continue the
        // same pattern. Field order therefore affects the result.
        __r = __r * 31 + CollectionUtil.GetHashCode(Properties);
        __r = __r * 31 + CollectionUtil.GetHashCode(Items);
        __r = __r * 31 + CollectionUtil.GetHashCode(ItemDefinitions);
        __r = __r * 31 + CollectionUtil.GetHashCode(WildcardItems);
        __r = __r * 31 + CollectionUtil.GetHashCode(Imports);
        __r = __r * 31 + CollectionUtil.GetHashCode(TargetErrors);
        __r = __r * 31 + CollectionUtil.GetHashCode(TargetWarnings);
        __r = __r * 31 + CollectionUtil.GetHashCode(TargetResults);
        return __r;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdProject (");
      // Disposing the cookie at the end of the block restores the previous indentation, so the
      // closing parenthesis prints at the outer level.
      using (printer.IndentCookie())
      {
        printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
        printer.Print("items = "); Items.PrintEx(printer); printer.Println();
        printer.Print("itemDefinitions = "); ItemDefinitions.PrintEx(printer); printer.Println();
        printer.Print("wildcardItems = "); WildcardItems.PrintEx(printer); printer.Println();
        printer.Print("imports = "); Imports.PrintEx(printer); printer.Println();
        printer.Print("targetErrors = "); TargetErrors.PrintEx(printer); printer.Println();
        printer.Print("targetWarnings = "); TargetWarnings.PrintEx(printer); printer.Println();
        printer.Print("targetResults = "); TargetResults.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      // ToString sends the same Print output to a SingleLinePrettyPrinter, so the text lists the
      // fields in the same order as Print.
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    //serializer.delegate
    public static CtxReadDelegate<List<RdProjectProperty>> ReadRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Read);
    /// <summary>
    /// Each list reader wraps the element type's own Read delegate. It is built once, when this
    /// class's static fields initialise.
    /// </summary>
    public static CtxReadDelegate<List<RdProjectItem>> ReadRdProjectItemList = SerializersEx.List(RdProjectItem.Read);
    public static CtxReadDelegate<List<RdProjectItemDefinition>> ReadRdProjectItemDefinitionList = SerializersEx.List(RdProjectItemDefinition.Read);
    public static CtxReadDelegate<List<RdProjectWildcardItem>> ReadRdProjectWildcardItemList = SerializersEx.List(RdProjectWildcardItem.Read);
    public static CtxReadDelegate<List<RdProjectImport>> ReadRdProjectImportList = SerializersEx.List(RdProjectImport.Read);
    public static CtxReadDelegate<List<RdLoadError>> ReadRdLoadErrorList = SerializersEx.List(RdLoadError.Read);
    public static CtxReadDelegate<List<RdTargetResult>> ReadRdTargetResultList = SerializersEx.List(RdTargetResult.Read);
    public static CtxReadDelegate<RdProject> Read = (ctx, reader) => 
    {
      // The fields are read in exactly the order Write emits them. Reordering either side makes
      // every later field decode from the wrong bytes.
      List<RdProjectProperty> properties = ReadRdProjectPropertyList(ctx, reader);
      List<RdProjectItem> items = ReadRdProjectItemList(ctx, reader);
      List<RdProjectItemDefinition> itemDefinitions = ReadRdProjectItemDefinitionList(ctx, reader);
      List<RdProjectWildcardItem> wildcardItems = ReadRdProjectWildcardItemList(ctx, reader);
      List<RdProjectImport> imports = ReadRdProjectImportList(ctx, reader);
      List<RdLoadError> targetErrors = ReadRdLoadErrorList(ctx, reader);
      // Warnings reuse the same RdLoadError list reader as errors; only their position right after
      // the errors marks them as warnings.
      List<RdLoadError> targetWarnings = ReadRdLoadErrorList(ctx, reader);
      List<RdTargetResult> targetResults = ReadRdTargetResultList(ctx, reader);
      // Going through the constructor means a decoded null list would still be rejected with
      // ArgumentNullException.
      RdProject __value = new RdProject(properties, items, itemDefinitions, wildcardItems, imports, targetErrors, targetWarnings, targetResults);
      return __value;
    };
    
    //serializer.delegate
    public static CtxWriteDelegate<List<RdProjectProperty>> WriteRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Write);
    public static CtxWriteDelegate<List<RdProjectItem>> WriteRdProjectItemList = SerializersEx.List(RdProjectItem.Write);
    public static CtxWriteDelegate<List<RdProjectItemDefinition>> WriteRdProjectItemDefinitionList = SerializersEx.List(RdProjectItemDefinition.Write);
    public static CtxWriteDelegate<List<RdProjectWildcardItem>> WriteRdProjectWildcardItemList = SerializersEx.List(RdProjectWildcardItem.Write);
    public static CtxWriteDelegate<List<RdProjectImport>> WriteRdProjectImportList = SerializersEx.List(RdProjectImport.Write);
    public static CtxWriteDelegate<List<RdLoadError>> WriteRdLoadErrorList = SerializersEx.List(RdLoadError.Write);
    public static CtxWriteDelegate<List<RdTargetResult>> WriteRdTargetResultList = SerializersEx.List(RdTargetResult.Write);
    /// <summary>
    /// This order (properties, items, definitions, wildcards, imports, errors, warnings, results)
    /// must mirror Read.
    /// </summary>
    public static CtxWriteDelegate<RdProject> Write = (ctx, writer, value) =>
    {
      WriteRdProjectPropertyList(ctx, writer, value.Properties);
      WriteRdProjectItemList(ctx, writer, value.Items);
      WriteRdProjectItemDefinitionList(ctx, writer, value.ItemDefinitions);
      WriteRdProjectWildcardItemList(ctx, writer, value.WildcardItems);
      WriteRdProjectImportList(ctx, writer, value.Imports);
      WriteRdLoadErrorList(ctx, writer, value.TargetErrors);
      // Warnings are written with the error-list writer, immediately after the errors, matching
      // the read side.
      WriteRdLoadErrorList(ctx, writer, value.TargetWarnings);
      WriteRdTargetResultList(ctx, writer, value.TargetResults);
    }
    ;
  }
}
