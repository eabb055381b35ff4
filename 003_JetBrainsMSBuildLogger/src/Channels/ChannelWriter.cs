using System;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Channels
{
	/// <summary>
	/// The writer end of a channel. Write queues the item; the channel sends it in the background.
	/// </summary>
	internal class ChannelWriter<TItem>
	{
		/// <summary>
		/// Puts the item's body into the buffer, which it may replace with a bigger one, and sets cb
		/// to the body's length.
		/// </summary>
		internal delegate void ItemSerializer(TItem item, ref byte[] buffer, out uint cb);

		[NotNull] private readonly Action<TItem> myFOnWrite;

		internal ChannelWriter([NotNull] Action<TItem> FOnWrite)
		{
			myFOnWrite = FOnWrite ?? throw new ArgumentNullException(nameof(FOnWrite));
		}

		internal void Write(TItem item)
		{
			myFOnWrite(item);
		}
	}
}
