/*
 * Carries length-prefixed messages one way over a named pipe between two ends on the local
 * machine. CreateReader opens an inbound server pipe under a fresh GUID name and runs a pump. The
 * pump waits for one writer, then repeatedly reads an 8-byte Header and its body and hands the
 * body to the callback. CreateWriter connects a client to that name and drains a concurrent queue
 * through its own pump, writing each serialized item as header plus body. Both pumps are tied to
 * the Lifetime: termination cancels them and blocks until they finish, and the writer first sends
 * whatever is still queued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.MSBuild.Logger.Annotations;
using JetBrains.MSBuild.Logger.Infra.Imitations;

namespace JetBrains.MSBuild.Logger.Channels
{
	internal class NamedPipeMessageChannel : IPipeMessageChannel
	{
		/// <summary>
		/// Shared instance; the class holds no per-channel state, since everything lives in the
		/// closures each call creates.
		/// </summary>
		[NotNull]
		public static readonly IPipeMessageChannel Factory = new NamedPipeMessageChannel();

		/// <summary>
		/// 1 MiB pipe buffers in a 64-bit process, 4 KiB in a 32-bit one.
		/// </summary>
		private static readonly int PipeBufferSize = IntPtr.Size > 4 ? 1048576 : 4096;

		private NamedPipeMessageChannel()
		{
		}

		/// <summary>
		/// Frame prefix sent before every body; it is copied raw in native byte order, which both
		/// ends share because the client connects to the local machine.
		/// </summary>
		private struct Header
		{
			public static readonly uint MagicValue = 573036119;
			/// <summary>
			/// Two uint fields, so 8 bytes.
			/// </summary>
			public static readonly unsafe int Sizeof = sizeof (Header);

			public uint Magic;
			public uint BodyLength;

			public static unsafe Header ReinterpretCastFrom(byte[] buffer, int offset)
			{
				// Guards the raw pointer copy below; fewer than 8 bytes from offset throws instead
				// of reading past the array.
				if (offset < 0 || offset + Sizeof > buffer.Length)
					throw new ArgumentOutOfRangeException("offset", offset, "Falls out.");
				fixed (byte* pBuffer = buffer)
					return *(Header*) (pBuffer + offset);
			}

			public unsafe void ReinterpretCastTo(byte[] buffer, int offset)
			{
				if (offset < 0 || offset + Sizeof > buffer.Length)
					throw new ArgumentOutOfRangeException("offset", offset, "Falls out.");
				fixed (byte* pBuffer = buffer)
					*(Header*) (pBuffer + offset) = this;
			}

			public uint GetValidatedBodyLength()
			{
				// A wrong magic means the stream is foreign or out of step; the reader logs this
				// FormatException and tries the next header.
				if (Magic != MagicValue)
					throw new FormatException("Corrupted data.");
				return BodyLength;
			}

			public static Header FromBodyLength(uint cb)
			{
				return new Header {Magic = MagicValue, BodyLength = cb};
			}
		}

		ChannelReader IPipeMessageChannel.CreateReader(
			[NotNull] Lifetime lifetime,
			[NotNull] Action<byte[], uint, uint> FOnRead,
			[NotNull] ILogger logger)
		{
			if (lifetime == null) throw new ArgumentNullException("lifetime");
			if (FOnRead == null) throw new ArgumentNullException("FOnRead");
			if (logger == null) throw new ArgumentNullException("logger");

			// A fresh name per reader; it travels to the writer side through the returned
			// ChannelReader.
			var sChannelName = Guid.NewGuid().ToUpperCurlyString();
			try
			{
				// Inbound only, with a single instance allowed, so no second client can connect
				// while the first holds it.
				var pipe = new NamedPipeServerStream(
					sChannelName, PipeDirection.In,
					1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, PipeBufferSize, PipeBufferSize
				);
				lifetime.AddDispose(pipe);

				var canceler = new CancellationTokenSource();
				// The wait for a writer, and a read on Unix, do not watch the token; closing the pipe
				// ends them.
				canceler.Token.Register(pipe.Dispose);
				// StartNew with an async lambda yields Task<Task>, and the outer task finishes at
				// the first await, so the Unwrap below is what tracks the pump to its end.
				var taskReader = Task.Factory.StartNew(
					async () =>
					{
						try
						{
							await Task.Factory.FromAsync(pipe.BeginWaitForConnection, pipe.EndWaitForConnection, null).ConfigureAwait(false);
							// The wait can end without a connection when cancellation has closed
							// the pipe.
							if (!pipe.IsConnected)
								return;

							// 80 KiB starting buffer, reused for every message.
							var buffer = new byte[80 << 10];
							while (!lifetime.IsTerminated)
							{
								try
								{
									int read;

									var offset = 0;
									// A read may return fewer bytes than asked, so loop until all
									// 8 header bytes are in; a zero read means the writer closed,
									// which ends the pump quietly.
									while (offset < Header.Sizeof)
									{
										read = await pipe.ReadAsync(buffer, offset, Header.Sizeof - offset, canceler.Token).ConfigureAwait(false);
										offset += read;
										if (read == 0 || !pipe.IsConnected) return;
									}

									if (offset != Header.Sizeof)
										throw new InvalidOperationException("Failed to read the expected length.");

									offset = 0;

									var header = Header.ReinterpretCastFrom(buffer, 0);
									var cb = header.GetValidatedBodyLength();
									// Grows to at least double: with 81920 bytes and cb = 100000
									// the new size is 163840. Old bytes are dropped, since the
									// body is read from offset 0.
									if (buffer.Length < cb)
										buffer = new byte[Math.Max(buffer.Length << 1, cb)];

									while (offset < cb)
									{
										read = await pipe.ReadAsync(buffer, offset, (int) (cb - offset), canceler.Token);
										offset += read;
										if (read == 0 || !pipe.IsConnected) return;
									}

									// The callback gets the reused buffer and must consume or copy
									// the cb bytes before returning, because the next message
									// overwrites them.
									FOnRead(buffer, 0, cb);
								}
								catch (TaskCanceledException)
								{
									// Cancellation escapes so the pump stops; any other error is
									// logged and the loop reads the next header.
									throw;
								}
								catch (Exception ex)
								{
									logger.Error(ex, "Error reading message.");
								}
							}
						}
						catch (TaskCanceledException)
						{
							throw;
						}
						catch (Exception ex)
						{
							logger.Error(ex, "Error running the message reader pump.");
						}
					},
					canceler.Token);
				// Logs a faulted pump's exception; the shutdown wait is on this continuation
				// rather than on the pump itself.
				var taskReaderExceptionWrapped = taskReader.Unwrap().ContinueWith(
					t => t.Exception.WithNotNull(
						ex => logger.Error(ex)
					)
				);
				// Shutdown blocks until the reader pump has finished. The cancel runs first and closes
				// the pipe, so a writer that never came does not keep it waiting.
				lifetime.AddAction(() => JetDispatcher.RunOrSleep(taskReaderExceptionWrapped, TimeSpan.MaxValue));
				lifetime.AddAction(canceler.Cancel);
				return new ChannelReader(sChannelName, taskReaderExceptionWrapped);
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Failed to set up the reader channel.");
				// Setup failed: the caller still gets the name and an already finished task, so
				// waiting on it at shutdown returns at once.
				return new ChannelReader(sChannelName, Task.FromResult(Missing.Value));
			}
		}

		ChannelWriter<TItem> IPipeMessageChannel.CreateWriter<TItem>(
			[NotNull] Lifetime lifetime,
			[NotNull] string sChannelName,
			[NotNull] ChannelWriter<TItem>.ItemSerializer serializer,
			[NotNull] ILogger logger)
		{
			if (lifetime == null) throw new ArgumentNullException("lifetime");
			if (sChannelName == null) throw new ArgumentNullException("sChannelName");
			if (serializer == null) throw new ArgumentNullException("serializer");
			if (logger == null) throw new ArgumentNullException("logger");

			// Client end of the reader's pipe on the local machine ".".
			var pipe = new NamedPipeClientStream(
				".", sChannelName, PipeDirection.Out,
				// No impersonation is necessary.
				PipeOptions.Asynchronous, TokenImpersonationLevel.None,
				// The pipe is only used by the child process,
				// should somebody else try to open it, it is what they want.
				HandleInheritability.None
			);
			lifetime.AddDispose(pipe);
			// ReSharper disable once AccessToDisposedClosure
			var cancellationToken = new CancellationTokenSource().With(cts => lifetime.AddAction(cts.Cancel)).Token;

			var queueItemsToSend = new ConcurrentQueue<TItem>();
			var waithandle = new ManualResetAwaitHandle();
			var taskPump = Task.Factory.StartNew(
				async () =>
				{
					// Blocking connect inside the pump lets CreateWriter return at once; items
					// written meanwhile wait in the queue.
					pipe.Connect();

					var bufferBody = new byte[80 << 10];
					var bufferHeader = new byte[Header.Sizeof];

					// Keeps looping after termination until the queue is empty, so late items are
					// flushed.
					while (!lifetime.IsTerminated || !queueItemsToSend.IsEmpty)
					{
						TItem item;
						// Armed before draining, so a Set from a write during the drain releases
						// this wait and no item is left unseen.
						var interruption = waithandle.ResetAndWaitAsync();
						while (queueItemsToSend.TryDequeue(out item))
						{
							try
							{
								uint cb;
								try
								{
									// The serializer may swap bufferBody for a larger array and
									// reports the body length in cb.
									serializer(item, ref bufferBody, out cb);
								}
								catch (Exception ex)
								{
									throw new Exception("The custom serializer has failed to serialize the item.", ex);
								}

								var header = Header.FromBodyLength(cb);
								header.ReinterpretCastTo(bufferHeader, 0);

								await pipe.WriteAsync(bufferHeader, 0, Header.Sizeof, CancellationToken.None);
								await pipe.WriteAsync(bufferBody, 0, (int) cb, CancellationToken.None);
							}
							catch (Exception ex)
							{
								// A failed item is logged and skipped; the pump goes on with the
								// next one.
								logger.Error(ex, "Failed to send the message.");
							}
						}

						// Termination must be checked here only because
						// there may be unhandled written items in the queue.
						if (lifetime.IsTerminated) continue;
						await interruption;
					}
				},
				cancellationToken).Unwrap();

			lifetime.AddAction(
				() =>
				{
					// Wakes the pump so it sees termination, then blocks until it has flushed the
					// queue and stopped.
					waithandle.Set();
					JetDispatcher.RunOrSleep(taskPump, TimeSpan.MaxValue);
				});

			return new ChannelWriter<TItem>(
				item =>
				{
					// Why would anybody react on OnWrite *after* the channel has been closed?
					lifetime.LogAssertIsAlive();

					// Enqueue before Set so the woken pump finds the item.
					queueItemsToSend.Enqueue(item);
					waithandle.Set();
				});
		}

		/// <summary>
		/// Auto-resetting wake-up for one waiter: any number of Set calls between two waits
		/// collapse into a single release.
		/// </summary>
		private class ManualResetAwaitHandle
		{
			/// <summary>
			/// 1 while a release is allowed; it keeps the semaphore, capped at 1, from being
			/// released twice, which would throw.
			/// </summary>
			private int myCanRelease = 1;
			private readonly SemaphoreSlim mySemaphore = new SemaphoreSlim(0, 1);

			[NotNull]
			public async Task ResetAndWaitAsync()
			{
				await mySemaphore.WaitAsync();
				Interlocked.MemoryBarrier();
				// Re-enables Set only after this wait has consumed the pending release.
				myCanRelease = 1;
			}

			public void Set()
			{
				if (Interlocked.CompareExchange(ref myCanRelease, 0, 1) == 1)
					mySemaphore.Release();
			}
		}
	}
}
