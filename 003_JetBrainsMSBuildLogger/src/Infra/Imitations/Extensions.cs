/*
 * Small extension helpers: null checks that throw, prefix trimming, fluent With calls, assembly
 * path lookup and whole-buffer stream writes. ToUpperCurlyString formats a Guid as upper-case
 * braced text on the stack, which the pipe channel uses for pipe names.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	internal static class Extensions
	{
		private static void Fail(string message)
		{
			throw new Exception(message);
		}

		[NotNull]
		internal static string GetPath([NotNull] this Assembly @this)
		{
			if (@this == null) throw new ArgumentNullException("this");
			// EscapedCodeBase is a file URI; LocalPath unescapes it into a file-system path and
			// GetFullPath normalizes that path.
			return Path.GetFullPath(new Uri(@this.EscapedCodeBase, UriKind.Absolute).LocalPath);
		}

		/// <summary>
		/// Writes two bytes as four hex digits, high nibble first, and returns the offset past
		/// them; 0xAB, 0x01 gives "AB01".
		/// </summary>
		private static unsafe int HexsToChars(char* guidChars, int offset, int a, int b)
		{
			guidChars[offset++] = HexToChar(a >> 4);
			guidChars[offset++] = HexToChar(a);
			guidChars[offset++] = HexToChar(b >> 4);
			guidChars[offset++] = HexToChar(b);
			return offset;
		}

		private static char HexToChar(int a)
		{
			a = a & 15;
			// 0x30 is '0' and 0x41 is 'A', so 0–9 become digits and 10–15 become A–F.
			return (char) (a > 9 ? a - 10 + 0x41 : a + 0x30);
		}

		[ContractAnnotation("null=>true")]
		internal static bool IsEmpty([CanBeNull] this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[ContractAnnotation("value:null=>void;=>notnull")]
		internal static T NotNull<T>(this T value, [NotNull] string message) where T : class
		{
			// A null value raises a plain Exception carrying the message; otherwise the value is
			// returned for chaining.
			if (null == value) Fail(message);
			return value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[ContractAnnotation("value:null=>void;=>notnull")]
		internal static T NotNull<T>(this T value) where T : class
		{
			if (null == value) Fail(string.Format("{0} is null", typeof(T).FullName));
			return value;
		}

		[NotNull]
		internal static string QuoteIfNeeded([NotNull] this string @this)
		{
			return @this;
		}

		/// <summary>
		/// The "B" form in upper case: {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}. The first three fields
		/// are stored little-endian in the byte array.
		/// </summary>
		[NotNull]
		internal static unsafe string ToUpperCurlyString(this Guid guid)
		{
			var b = guid.ToByteArray();
			// 38 = 32 hex digits, 4 dashes and 2 braces.
			var chars = stackalloc char[38];
			chars[0] = '{';
			// Indices 3,2,1,0, then 5,4 and 7,6 print the first three fields most significant byte
			// first; from index 8 on, bytes print in array order.
			var offset = HexsToChars(chars, 1, b[3], b[2]);
			offset = HexsToChars(chars, offset, b[1], b[0]);
			chars[offset++] = '-';
			offset = HexsToChars(chars, offset, b[5], b[4]);
			chars[offset++] = '-';
			offset = HexsToChars(chars, offset, b[7], b[6]);
			chars[offset++] = '-';
			offset = HexsToChars(chars, offset, b[8], b[9]);
			chars[offset++] = '-';
			offset = HexsToChars(chars, offset, b[10], b[11]);
			offset = HexsToChars(chars, offset, b[12], b[13]);
			offset = HexsToChars(chars, offset, b[14], b[15]);
			chars[offset] = '}';
			return new string(chars, 0, 38);
		}

		internal static string TrimFromStart(this string from, string what)
		{
			return TrimFromStart(from, what, StringComparison.Ordinal);
		}

		internal static string TrimFromStart(this string from, string what, StringComparison comparison)
		{
			// Null or empty input, or an empty prefix, returns from unchanged; "abc" with "ab"
			// gives "c", and with "x" it gives "abc".
			if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(what))
				return from;
			return from.StartsWith(what, comparison) ? from.Substring(what.Length) : from;
		}

		[DebuggerStepThrough]
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal static T With<T>(this T control, [NotNull] [InstantHandle] Action<T> action)
		{
			// Runs the action on the value and returns that same value, so setup can happen inside
			// an expression.
			action(control);
			return control;
		}

		[DebuggerStepThrough]
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal static T WithNotNull<T>([CanBeNull] this T item, [NotNull] [InstantHandle] Action<T> F)
		{
			if (F == null) throw new ArgumentNullException("F");
			// The action runs only for a non-null item; the item is returned either way.
			if (null != item)
				F(item);
			return item;
		}

		internal static void Write([NotNull] this Stream stream, [NotNull] byte[] buffer)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			if (buffer == null) throw new ArgumentNullException("buffer");
			stream.Write(buffer, 0, buffer.Length);
		}
	}
}
