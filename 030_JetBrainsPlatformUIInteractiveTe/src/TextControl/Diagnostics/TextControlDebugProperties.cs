/*
 * Holds two string properties for text control diagnostics, which live as long as the given
 * lifetime.
 */
using JetBrains.DataFlow;

namespace JetBrains.Platform.UIInteractive.Text.TextControl.Diagnostics
{
  public class TextControlDebugProperties
  {
    public IProperty<string> Roles { get; private set; }

    public IProperty<string> Extras { get; private set; }

    public TextControlDebugProperties(Lifetime lifetime)
    {
      // GetType() uses the runtime type, so a subclass names its properties after itself, not
      // after this class.
      Roles = new Property<string>(lifetime, GetType().Name + "::Roles");
      Extras = new Property<string>(lifetime, GetType().Name + "::Extras");
    }
  }
}
