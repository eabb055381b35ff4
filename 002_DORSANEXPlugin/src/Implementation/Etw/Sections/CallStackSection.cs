/*
 * Joins two sections into a list of call stacks. The Int64 index section stores, for each stack,
 * the exclusive end position of its frames in the flat ulong data section. Stack i therefore spans
 * from the previous entry's end, or 0 for the first stack, up to its own end. Enumeration visits
 * stacks by index through IndexableStreamingSectionEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage.Impl;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class CallStackSection : IIndexableStreamingSection<CallStack>
	{
		private readonly Int64Section myIndexSection;
		private readonly IndexableStreamingSection<ulong> myDataSection;

		public CallStackSection([NotNull] Int64Section indexSection, [NotNull] IndexableStreamingSection<ulong> dataSection)
		{
			myIndexSection = indexSection ?? throw new ArgumentNullException(nameof(indexSection));
			myDataSection = dataSection ?? throw new ArgumentNullException(nameof(dataSection));
		}

		public long CurrentCount => myIndexSection.CurrentCount;

		public CallStack this[long index]
		{
			get
			{
				// Example: index entries 3 and 7 give stack 1 the frames at data positions 3
				// through 6, which is four values.
				var indexFrom = index == 0 ? 0 : myIndexSection[index - 1];
				var indexTo = myIndexSection[index];
				// The count is cast to int, and each read of the indexer allocates a new array and
				// copies the frames into it.
				var count = (int) (indexTo - indexFrom);
				var result = new ulong[count];
				for (int i = 0; i < count; i++)
					result[i] = myDataSection[indexFrom + i];
				return new CallStack(result);
			}
		}

		public IStreamingSectionEnumerator<CallStack> GetEnumerator() => new IndexableStreamingSectionEnumerator<CallStack>(this);

		IEnumerator<CallStack> IEnumerable<CallStack>.GetEnumerator() => GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
