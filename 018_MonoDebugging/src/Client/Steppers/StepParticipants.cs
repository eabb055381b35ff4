namespace Mono.Debugging.Client.Steppers
{
  /// <summary>
  /// Looks at a completed step before it is reported; may step on (and then returns true) so the user doesn't stop
  /// there. Handlers are asked in descending <see cref="Priority"/>; the first that takes the step wins.
  /// </summary>
  public interface IStepHandler<TThread, in TAfterStepState, TStepContext>
    where TStepContext : StepContext<TThread>
  {
    int Priority { get; }
    bool TryStepComplete(TAfterStepState state);
  }

  /// <summary>
  /// Is told of every step before it is made, and of a break that ends stepping.
  /// </summary>
  public interface IStepListener<TThread, in TStepContext>
    where TStepContext : StepContext<TThread>
  {
    void BeforeStepInto(TStepContext stepContext);
    void BeforeStepOver(TStepContext stepContext);
    void BeforeStepOut(TStepContext stepContext);
    void BeforeSmartStepInto(SmartStepIntoInfo smartStepIntoInfo);
    void OnDebuggerBreak();
  }

  /// <summary>
  /// May make a step its own way instead of the stepper's default (returns true when it did). Asked in descending
  /// <see cref="Priority"/>.
  /// </summary>
  public interface IAdditionalStepper<TThread, in TStepContext>
    where TStepContext : StepContext<TThread>
  {
    int Priority { get; }
    bool TryStepInto(TStepContext stepContext);
    bool TryStepOver(TStepContext stepContext);
    bool TryStepOut(TStepContext stepContext);
  }
}
