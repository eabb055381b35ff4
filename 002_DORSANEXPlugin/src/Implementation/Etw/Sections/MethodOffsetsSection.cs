/*
 * Combines a MethodOffsetsIndexSection and a flat Int32Section into per-method arrays of offsets
 * and colors. Each index entry's LastMethodOffsetsIndex is the exclusive end of that method's
 * range. The range starts where the previous entry ended, or at 0 for the first entry. The first
 * half of the range holds offsets and the second half holds colors, so the two arrays are always
 * the same length.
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
	public class MethodOffsetsSection : IIndexableStreamingSection<MethodOffsets>
	{
		private readonly MethodOffsetsIndexSection myIndexSection;
		private readonly Int32Section myDataSection;

		public MethodOffsetsSection([NotNull] MethodOffsetsIndexSection indexSection, [NotNull] Int32Section dataSection)
		{
			myIndexSection = indexSection ?? throw new ArgumentNullException(nameof(indexSection));
			myDataSection = dataSection ?? throw new ArgumentNullException(nameof(dataSection));
		}

		public long CurrentCount => myIndexSection.CurrentCount;

		public MethodOffsets this[long index]
		{
			get
			{
				// For index 0 there is no previous entry, so the range starts at the beginning of
				// the data section.
				var rangeStartIndex = index == 0 ? 0 : myIndexSection[index - 1].LastMethodOffsetsIndex;
				var rangeSize = myIndexSection[index];
				// Example: a previous end of 10 and an end of 16 give set 3, offsets at positions
				// 10 to 12 and colors at 13 to 15. Integer division drops the last value of an
				// odd-length range.
				var set = (uint) (rangeSize.LastMethodOffsetsIndex - rangeStartIndex) / 2;
				var offsets = new int[set];
				for (int i = 0; i < set; i++)
					offsets[i] = myDataSection[rangeStartIndex + i];
				var colors = new int[set];
				// Moves the start past the offsets half so the second loop reads the colors.
				rangeStartIndex += set;
				for (int i = 0; i < set; i++)
					colors[i] = myDataSection[rangeStartIndex + i];
				return new MethodOffsets(rangeSize.MethodId, offsets, colors);
			}
		}

		public IStreamingSectionEnumerator<MethodOffsets> GetEnumerator() => new IndexableStreamingSectionEnumerator<MethodOffsets>(this);
		IEnumerator<MethodOffsets> IEnumerable<MethodOffsets>.GetEnumerator() => GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
