/*
 * Runs one method call in the debuggee as an asynchronous operation backed by a task.
 * InvokeAsyncImpl starts the call and returns the task. The completion callback maps a normal
 * return, a thrown debuggee exception, an abort or a failure to a result, a cancellation or an
 * exception. AbortImpl stops the call through the handle saved at start. The session timestamp
 * advances whenever a call ends or fails to start.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  internal class SoftMethodCall : AsyncOperationBase<Value>
  {
    private readonly SoftEvaluationContext ctx;
    private readonly MethodMirror function;
    private readonly Value[] args;
    private readonly Mirror obj;
    /// <summary>
    /// Breakpoints are off and only the invoking thread runs during the call; enableOutArgs adds
    /// ReturnOutArgs.
    /// </summary>
    private readonly InvokeOptions options = InvokeOptions.DisableBreakpoints | InvokeOptions.SingleThreaded;
    
    private readonly TaskCompletionSource<OperationResult<Value>> tcs =
      new TaskCompletionSource<OperationResult<Value>>();

    private IInvokeAsyncResult invokeAsyncResult;

    public SoftMethodCall(ILogger logger, SoftEvaluationContext ctx, MethodMirror function,
      Mirror obj, Value[] args, bool enableOutArgs) : base(logger)
    {
      this.ctx = ctx;
      this.function = function;
      this.obj = obj;
      this.args = args;

      if (enableOutArgs)
      {
        options |= InvokeOptions.ReturnOutArgs;
      }
    }

    public override string Description
    {
      get
      {
        try
        {
          return function.DeclaringType.FullName + "." + function.Name;
        }
        catch (Exception e)
        {
          Logger.Error(e, "Exception during getting description of method");
          return "[Unknown method]";
        }
      }
    }

    protected override Task<OperationResult<Value>> InvokeAsyncImpl()
    {
      try
      {
        var invokeOptions = options;
        // For a struct receiver, the possibly modified copy of this is also returned.
        if (obj is StructMirror)
        {
          invokeOptions |= InvokeOptions.ReturnOutThis;
        }

        invokeAsyncResult = (IInvokeAsyncResult)InvocationsAPI.BeginInvokeMethod(obj, ctx.Thread, function, args, invokeOptions,
          (ar => {
            // Advances the timestamp before any outcome is set, because the debuggee has run.
            UpdateSessionState();
            try
            {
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
              // A debuggee exception becomes a successful result flagged as an exception and
              // carries the exception object; without that object the task faults.
              if (ex.Exception != null)
              {
                tcs.SetResult(new SoftOperationResult(ex.Exception, true, null));
              }
              else
              {
                tcs.SetException(new EvaluatorException("Target method has thrown an exception but the exception object is inaccessible"));
              }
            }
            catch (CommandException ex)
            {
              // INVOKE_ABORTED is how an abort arrives, so it cancels the task instead of faulting
              // it.
              if (ex.ErrorCode == ErrorCode.INVOKE_ABORTED)
              {
                tcs.TrySetCanceled();
              }
              else
              {
                tcs.SetException(new EvaluatorException(ex.Message));
              }
            }
            catch (Exception ex) when (
              ex is ObjectCollectedException || ex is InvalidStackFrameException
              || ex is VMNotSuspendedException || ex is NotSupportedException || ex is AbsentInformationException
              || ex is ArgumentException)
            {
              // Known failures of the target or connection become EvaluatorException with the same
              // message; any other exception is logged and set as is.
              tcs.SetException(new EvaluatorException(ex.Message));
            }
            catch (Exception ex)
            {
              Logger.Error(ex, "Unexpected exception has been thrown when ending the invocation of " + GetInfo());
              tcs.SetException(ex);
            }
          }), null);
        
        return tcs.Task;
      }
      catch (Exception e)
      {
        // Starting the call failed, so the timestamp still advances and the error is rethrown to
        // the caller instead of reaching the task.
        UpdateSessionState();
        Logger.Error(e, "Unexpected exception has been thrown when invoking " + GetInfo());
        throw;
      }
    }
    
    /// <summary>
    /// Builds a log description from the receiver's type; a null or unrecognized receiver shows as
    /// [null].
    /// </summary>
    private string GetInfo()
    {
      try
      {
        TypeMirror type = null;
        if (obj is ObjectMirror)
        {
          type = ((ObjectMirror)obj).Type;
        }
        else if (obj is TypeMirror)
        {
          type = (TypeMirror)obj;
        }
        else if (obj is StructMirror)
        {
          type = ((StructMirror)obj).Type;
        }

        return string.Format("method {0} on object {1}", function.FullName, type == null ? "[null]" : type.FullName);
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
      // Null when the invocation never started, so there is nothing to abort.
      if (invokeAsyncResult == null)
      {
        Logger.Error("invokeAsyncResult is null");
        return;
      }

      try
      {
        invokeAsyncResult.Abort();
      }
      catch (VMDisconnectedException ex)
      {
        Logger.Verbose("Process has exited: " + ex.Message);
        // A disconnected VM cancels the task directly; other exceptions from Abort propagate.
        tcs.SetCanceled();
      }
    }
  }
}
