/*
 * Pairs a target name with the list of task items it produced, and encodes, compares and prints
 * that pair. Write emits the name followed by the item list, which uses a list serializer built
 * once from RdTaskItem's own Write; Read mirrors that order through the matching list reader.
 * Equality and hashing both depend on the name and on the items in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel {
	public class RdTargetResult : IPrintable, IEquatable<RdTargetResult> {
		public string Target {get; private set;}
		
		public List<RdTaskItem> TargetItems {get; private set;}
		
		public RdTargetResult(
			string target,
			List<RdTaskItem> targetItems
		)
		{
			// Both fields are required; an empty item list is accepted.
			if (target == null) throw new ArgumentNullException("target");
			if (targetItems == null) throw new ArgumentNullException("targetItems");
			
			Target = target;
			TargetItems = targetItems;
		}
		
		
		public static CtxReadDelegate<List<RdTaskItem>> ReadRdTaskItemList = SerializersEx.List(RdTaskItem.Read);
		public static CtxReadDelegate<RdTargetResult> Read = (ctx, reader) => 
		{
			var target = reader.ReadString();
			var targetItems = ReadRdTaskItemList(ctx, reader);
			return new RdTargetResult(target, targetItems);
		};
		
		
		public static CtxWriteDelegate<List<RdTaskItem>> WriteRdTaskItemList = SerializersEx.List(RdTaskItem.Write);
		public static CtxWriteDelegate<RdTargetResult> Write = (ctx, writer, value) => 
		{
			writer.Write(value.Target);
			WriteRdTaskItemList(ctx, writer, value.TargetItems);
		};
		
		
		public bool Equals(RdTargetResult other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// Items are compared pairwise with their own Equals, so two results with the same
			// items in another order are unequal.
			return	Target == other.Target &&
				TargetItems.SequenceEqual(other.TargetItems);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((RdTargetResult)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				// Name hash h1 and list hash h2 combine as h1*31 + h2; for example, 2 and 7 give
				// 69.
				hash = hash * 31 + Target.GetHashCode();
				hash = hash * 31 + CollectionUtil.GetHashCode<RdTaskItem>(TargetItems);
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdTargetResult (");
			using (printer.IndentCookie())
			{
				printer.Print("target = "); Target.PrintEx(printer); printer.Println();
				printer.Print("targetItems = "); TargetItems.PrintEx(printer); printer.Println();
			}
			printer.Print(")");
		}
		
		/// <summary>
		/// This goes through Print, so any field added to Print appears here too.
		/// </summary>
		public override string ToString()
		{
			var printer = new SingleLinePrettyPrinter();
			Print(printer);
			return printer.ToString();
		}
	}
}
