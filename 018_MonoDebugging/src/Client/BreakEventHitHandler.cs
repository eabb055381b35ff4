/*
 * Serializable callback that gets an action id and the hit break event and returns a bool.
 */
using System;

namespace Mono.Debugging.Client;

[Serializable]
public delegate bool BreakEventHitHandler(string actionId, BreakEvent be);
