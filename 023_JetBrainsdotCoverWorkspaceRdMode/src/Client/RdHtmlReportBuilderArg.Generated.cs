/*
 * Immutable request argument for the HTML report call. It carries a target file name, a flag for
 * environment-specific info, web proxy settings and a progress identifier. The constructor
 * requires all three reference fields to be non-null, so equality, hashing, printing and Write use
 * them without checks. Equality and the hash cover all four fields. The wire format is the fields
 * in declaration order: string, bool, proxy settings, string.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Serialization;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client {
	public class RdHtmlReportBuilderArg : IPrintable, IEquatable<RdHtmlReportBuilderArg> {
		[NotNull]
		public String FileName {get; private set;}
		
		/// <summary>
		/// The only value-type field, and so the one field the constructor does not null-check.
		/// </summary>
		public Boolean IncludeEnvironmentSpecificInfo {get; private set;}

		[NotNull]
		public RdWebProxySettings WebProxySettings {get; private set;}

		[NotNull]
		public String ProgressId {get; private set;}
		
		//constructor
		public RdHtmlReportBuilderArg(
			[NotNull] String fileName, 
			Boolean includeEnvironmentSpecificInfo, 
			[NotNull] RdWebProxySettings webProxySettings, 
			[NotNull] String progressId
		) {
			if (fileName == null) throw new ArgumentNullException("fileName");
			if (webProxySettings == null) throw new ArgumentNullException("webProxySettings");
			if (progressId == null) throw new ArgumentNullException("progressId");
			
			FileName = fileName;
			IncludeEnvironmentSpecificInfo = includeEnvironmentSpecificInfo;
			WebProxySettings = webProxySettings;
			ProgressId = progressId;
		}
		
		/// <summary>
		/// Lets callers unpack with var (name, env, proxy, id) = arg; the out parameters follow the
		/// constructor's parameter order.
		/// </summary>
		public void Deconstruct([NotNull] out String fileName, out Boolean includeEnvironmentSpecificInfo, [NotNull] out RdWebProxySettings webProxySettings, [NotNull] out String progressId)
		{
			fileName = FileName;
			includeEnvironmentSpecificInfo = IncludeEnvironmentSpecificInfo;
			webProxySettings = WebProxySettings;
			progressId = ProgressId;
		}
		
		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Comparing exact runtime types means a subclass instance never equals a base-class
			// instance.
			return obj.GetType() == GetType() && Equals((RdHtmlReportBuilderArg)obj);
		}
		
		public bool Equals(RdHtmlReportBuilderArg other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// Strings use ordinal ==, and the proxy settings use static Equals, which defers to
			// RdWebProxySettings's own equality. The && chain stops at the first differing field.
			return FileName == other.FileName && IncludeEnvironmentSpecificInfo == other.IncludeEnvironmentSpecificInfo && Equals(WebProxySettings, other.WebProxySettings) && ProgressId == other.ProgressId;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Folds the fields in order with factor 31, where false hashes to 0 and true to 1.
				// Take name hash 3, flag true, proxy hash 4 and id hash 2. Then
				// ((3*31+1)*31+4)*31+2 = (94*31+4)*31+2 = 2918*31+2 = 90460, and unchecked wraps
				// on overflow.
				var hash = 0;
				hash = hash * 31 + (FileName.GetHashCode());
				hash = hash * 31 + (IncludeEnvironmentSpecificInfo.GetHashCode());
				hash = hash * 31 + (WebProxySettings.GetHashCode());
				hash = hash * 31 + (ProgressId.GetHashCode());
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer) {
			printer.Println("RdHtmlReportBuilderArg (");
			using (printer.IndentCookie()) {
				printer.Print("fileName = "); FileName.PrintEx(printer); printer.Println();
				printer.Print("includeEnvironmentSpecificInfo = "); IncludeEnvironmentSpecificInfo.PrintEx(printer); printer.Println();
				printer.Print("webProxySettings = "); WebProxySettings.PrintEx(printer); printer.Println();
				printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
			}
			printer.Print(")");
		}
		
		public override string ToString() {
			var printer = new SingleLinePrettyPrinter();
			Print(printer);
			return printer.ToString();
		}
		
		
		/// <summary>
		/// Reads in the same sequence Write emits. Reordering either side would misread the bool
		/// and the strings.
		/// </summary>
		public static CtxReadDelegate<RdHtmlReportBuilderArg> Read = (SerializationCtx ctx, UnsafeReader reader) =>
		{
			var fileName = reader.ReadString();
			var includeEnvironmentSpecificInfo = reader.ReadBool();
			var webProxySettings = RdWebProxySettings.Read(ctx, reader);
			var progressId = reader.ReadString();
			var _result = new RdHtmlReportBuilderArg(fileName, includeEnvironmentSpecificInfo, webProxySettings, progressId);
			return _result;
		};
		
		public static CtxWriteDelegate<RdHtmlReportBuilderArg> Write = (SerializationCtx ctx, UnsafeWriter writer, RdHtmlReportBuilderArg value) =>
		{
			writer.Write(value.FileName);
			writer.Write(value.IncludeEnvironmentSpecificInfo);
			RdWebProxySettings.Write(ctx, writer, value.WebProxySettings);
			writer.Write(value.ProgressId);
		};
	}
}
