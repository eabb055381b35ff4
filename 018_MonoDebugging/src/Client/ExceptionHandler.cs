/*
 * Callback that gets an exception and returns a bool.
 */
using System;

namespace Mono.Debugging.Client;

public delegate bool ExceptionHandler(Exception ex);
