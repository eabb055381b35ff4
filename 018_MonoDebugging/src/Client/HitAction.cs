/*
 * Combinable flags for what a break event hit does; None means nothing.
 */
using System;

namespace Mono.Debugging.Client;

[Flags]
public enum HitAction
{
  None = 0,
  Break = 1,
  PrintExpression = 2,
  CustomAction = 4,
  PrintTrace = 8,
  PrintFullTrace = 16,
}
