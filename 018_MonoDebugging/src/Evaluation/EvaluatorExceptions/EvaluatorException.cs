using System;

namespace Mono.Debugging.Evaluation
{
  /// <summary>An expression could not be evaluated; the message says why, for the user.</summary>
  [Serializable]
  public class EvaluatorException : Exception
  {
    public EvaluatorException(string message) : base(message)
    {
    }

    public EvaluatorException(string message, Exception inner) : base(message, inner)
    {
    }
  }
}

namespace Mono.Debugging.Evaluation
{
  /// <summary>The evaluated code threw an exception in the debuggee (or in its interpretation).</summary>
  [Serializable]
  public class SyntheticEvaluatorExceptionThrownException : EvaluatorException
  {
    public SyntheticEvaluatorExceptionThrownException(string exceptionType, string message) : base($"{exceptionType}: {message}")
    {
      ExceptionType = exceptionType;
    }

    public string ExceptionType { get; }
  }
}

namespace Mono.Debugging.Evaluation.EvaluatorExceptions
{
  /// <summary>Calling methods in the debuggee is not allowed by the options.</summary>
  [Serializable]
  public class TargetInvokeDisabledException : EvaluatorException
  {
    public TargetInvokeDisabledException() : base("Target method evaluation is disabled")
    {
    }
  }

  /// <summary>The evaluation would need other threads to run, which the options do not allow.</summary>
  [Serializable]
  public class CrossThreadDependencyRejectedException : EvaluatorException
  {
    public CrossThreadDependencyRejectedException() : base("The function evaluation requires all threads to run")
    {
    }
  }


  /// <summary>The evaluation did not end in its time.</summary>
  [Serializable]
  public class EvaluationTimeoutException : EvaluatorException
  {
    public EvaluationTimeoutException() : base("Evaluation timed out")
    {
    }
  }
}
