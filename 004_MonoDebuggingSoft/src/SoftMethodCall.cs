/*
 * Runs one method invocation in the debuggee on the context's thread and exposes it as a task of
 * the result. The constructor fixes the invoke options, and InvokeAsyncImpl starts the call and
 * returns the task. The completion callback turns the outcome into a result, a cancellation or an
 * EvaluatorException. AbortImpl can stop a running call. Every completion, and a failed start,
 * bumps the session's debuggee timestamp.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Backend;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  internal class SoftMethodCall : AsyncOperationBase<Value>
  {
    private readonly SoftEvaluationContext ctx;
    private readonly MethodMirror function;
    private readonly Value[] args;
    private readonly IInvocableMethodOwnerMirror obj;
    private IInvokeAsyncResult invokeAsyncResult;
    /// <summary>
    /// By default breakpoints are off and only the invoking thread runs during the call.
    /// </summary>
    private readonly InvokeOptions options = InvokeOptions.DisableBreakpoints | InvokeOptions.SingleThreaded;
    /// <summary>
    /// Created once per instance, so an instance serves a single invocation.
    /// </summary>
    private readonly TaskCompletionSource<OperationResult<Value>> tcs = new TaskCompletionSource<OperationResult<Value>>();

    public SoftMethodCall(ILogger logger, SoftEvaluationContext ctx, MethodMirror function, IInvocableMethodOwnerMirror obj,
      Value[] args, bool enableOutArgs) : base(logger)
    {
      this.ctx = ctx;
      this.function = function;
      this.obj = obj;
      this.args = args;
      if (enableOutArgs)
      {
        options |= InvokeOptions.ReturnOutArgs;
      }
      // Virtual dispatch is requested only when the VM protocol is 2.40 or newer.
      if (function.VirtualMachine.Version.AtLeast(2, 40))
      {
        options |= InvokeOptions.Virtual;
      }
    }
    public override string Description
    {
      get
      {
        // Reading metadata can throw, so a placeholder name is returned instead.
        try
        {
          return function.DeclaringType.FullName + "." + function.Name;
        }
        catch (Exception ex)
        {
          Logger.Error(ex, "Exception during getting description of method");
          return "[Unknown method]";
        }
      }
    }

    protected override Task<OperationResult<Value>> InvokeAsyncImpl()
    {
      try
      {
        var invokingFlags = options;
        // For struct receivers the modified this value is returned as well, so changes made by the
        // call are not lost.
        if (obj is StructMirror)
        {
          invokingFlags |= InvokeOptions.ReturnOutThis;
        }

        invokeAsyncResult = (IInvokeAsyncResult) InvocationsAPI.BeginInvokeMethod(
          obj, ctx.Thread, function, args, invokingFlags, ar =>
          {
            // Runs first, so the timestamp moves even for cancelled or failed calls.
            UpdateSessionState();
            try
            {
              // A cancellation requested before completion wins, and the result is not read.
              if (Token.IsCancellationRequested)
              {
                tcs.TrySetCanceled();
                return;
              }

              var invokeResult = InvocationsAPI.EndInvokeMethodWithResult(obj, ar);

              tcs.SetResult(new SoftOperationResult(invokeResult.Result, false, invokeResult.OutArgs));
            }
            catch (InvocationException ex)
            {
              // An exception thrown by the target is a normal result flagged as an exception, not
              // a task fault.
              if (ex.Exception != null)
              {
                tcs.SetResult(new SoftOperationResult(ex.Exception, true, null));
              }
              else
              {
                tcs.SetException(new EvaluatorException(
                  "Target method has thrown an exception but the exception object is inaccessible"));
              }
            }
            catch (CommandException ex)
            {
              // An aborted invoke, such as one stopped by AbortImpl, surfaces as cancellation.
              if (ex.ErrorCode == ErrorCode.INVOKE_ABORTED)
              {
                tcs.TrySetCanceled();
              }
              else
              {
                tcs.SetException(new EvaluatorException(ex.Message));
              }
            }
            catch (Exception ex)
            {
              // These exceptions are bad, but they are not interesting frames in evaluator stack.
              // (Evaluator takes only EvaluatorException)
              if (ex is ObjectCollectedException || ex is InvalidStackFrameException ||
                  ex is VMNotSuspendedException || ex is NotSupportedException ||
                  ex is AbsentInformationException || ex is ArgumentException)
              {
                tcs.SetException(new EvaluatorException(ex.Message));
              }
              else
              {
                // Any other exception is logged with the method and receiver type and passed on
                // unwrapped.
                Logger.Error(ex, "Unexpected exception has thrown when ending invocation of " + GetInfo());
                tcs.SetException(ex);
              }
            }
          }, null);

        return tcs.Task;
      }
      catch (Exception e)
      {
        // A failure to start still bumps the timestamp, is logged and is rethrown, so no task
        // reaches the caller.
        UpdateSessionState();
        Logger.Error(e, "Unexpected exception has thrown when invoking " + GetInfo());
        throw;
      }
    }

    /// <summary>
    /// Takes the receiver type from an object, type or struct mirror; any other owner shows as
    /// "[null]".
    /// </summary>
    private string GetInfo()
    {
      try
      {
        TypeMirror type = null;
        if (obj is ObjectMirror mirror)
          type = mirror.Type;
        else if (obj is TypeMirror typeMirror)
          type = typeMirror;
        else if (obj is StructMirror structMirror)
          type = structMirror.Type;
        return $"method {function.FullName} on object {(type == null ? "[null]" : type.FullName)}";
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Error getting info for SDB MethodCall");
        return "[Unknown method]";
      }
    }

    private void UpdateSessionState()
    {
      ctx.Session.IncrementDebuggeeTimestamp();
    }

    protected override void AbortImpl(int abortCallTimes)
    {
      // An abort before the call has started has nothing to stop and is only logged.
      if (invokeAsyncResult == null)
      {
        Logger.Error("invokeAsyncResult is null");
        return;
      }
      try
      {
        invokeAsyncResult.Abort();
      }
      catch (VMDisconnectedException e)
      {
        Logger.Verbose("Process has be exited: " + e.Message);
        tcs.SetCanceled();
      }
    }
  }
}
