/*
 * Serializable writer that receives a level, a category and a message.
 */
using System;

namespace Mono.Debugging.Client;

[Serializable]
public delegate void DebugWriterDelegate(int level, string category, string message);
