// ReSharper disable once CheckNamespace
namespace JetBrains.Util
{
  using System;

  /// <summary>
  /// Encapsulates an exception message, and the full text of the exception and inner exceptions.
  /// </summary>
  [Serializable]
  internal class ExceptionText
  {
    public readonly string FullText;
    public readonly string Message;

    /// <summary>
    /// Constructs the encapsulation object
    /// </summary>
    /// <param name="message">The message contained in the Exception object</param>
    /// <param name="fullText">The full text of the exception, including inner exceptions.</param>
    public ExceptionText(string message, string fullText)
    {
      // A null text throws, so both readonly fields are never null after construction; empty
      // strings are still accepted.
      Message = message ?? throw new ArgumentNullException(nameof(message));
      FullText = fullText ?? throw new ArgumentNullException(nameof(fullText));
    }

    /// <summary>
    /// Displays only the short message; callers needing the details must read FullText.
    /// </summary>
    public override string ToString()
    {
      return Message;
    }
  }
}
