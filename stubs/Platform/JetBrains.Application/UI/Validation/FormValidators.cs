// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation.FormValidators): the validator
// of each form. A form's validator collects the checks that its controls bring (IValidatorProvider) or declare on their
// control fields (ValidatorAttribute) or were added by hand to the control's own validator before it joined the form,
// runs them, and follows them as their outcome changes; it checks again when the form is shown and when a control joins
// it. Plain: working.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace JetBrains.Application.UI.Validation
{
  public class FormValidators
  {
    private readonly Dictionary<Control, FormValidator> myValidators = new Dictionary<Control, FormValidator>();

    /// <summary>The validator of the control's form (of the control itself while it is in no form).</summary>
    public IFormValidator GetOrCreate(Control control)
    {
      var key = control.FindForm() ?? control;
      lock (myValidators)
      {
        if (!myValidators.TryGetValue(key, out var validator))
        {
          myValidators.Add(key, validator = new FormValidator(this, key));
          key.Disposed += (sender, args) => { lock (myValidators) myValidators.Remove(key); };
        }
        return validator;
      }
    }

    private sealed class FormValidator : IFormValidator
    {
      private readonly FormValidators myOwner;
      private readonly Control myRoot;
      private readonly Dictionary<object, IValidator[]> myCollected = new Dictionary<object, IValidator[]>();
      private readonly HashSet<IValidator> myFollowed = new HashSet<IValidator>();

      public FormValidator(FormValidators owner, Control root)
    {
      myOwner = owner;
      myRoot = root;
      Follow(root);
      if (root is Form form) form.Shown += (sender, args) => Update();
    }

    /// <summary>Checks again whenever a control joins the form (a wizard's next page, say).</summary>
    private void Follow(Control control)
    {
      control.ControlAdded += (sender, args) =>
      {
        Follow(args.Control);
        Update();
      };
      foreach (Control child in control.Controls) Follow(child);
    }

      public IList<IValidator> Validators { get; } = new List<IValidator>();
      public ValidatorSeverity Severity { get; private set; }
      public IEnumerable<IValidator> Failed => All().Where(validator => !validator.IsValid).ToList();
      public event EventHandler SeverityChanged;

      public void Update()
      {
        var all = All().ToList();
        foreach (var validator in all)
          if (myFollowed.Add(validator))
            validator.Changed += (sender, args) => Recompute();
        foreach (var validator in all)
          validator.Update();
        Recompute();
      }

      private IEnumerable<IValidator> All()
      {
        var live = new HashSet<object>();
        foreach (var control in Controls(myRoot))
        {
          if (control is IValidatorProvider provider)
          {
            live.Add(provider);
            if (!myCollected.ContainsKey(provider))
              myCollected[provider] = provider.Validators.ToArray();
          }
          foreach (var field in control.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            foreach (ValidatorAttribute attribute in field.GetCustomAttributes(typeof(ValidatorAttribute), true))
            {
              var key = Tuple.Create(control, field);
              live.Add(key);
              if (!myCollected.ContainsKey(key) && field.GetValue(control) is Control target)
                myCollected[key] = new[] {attribute.CreateValidator(target, control)};
            }
        }
        foreach (var gone in myCollected.Keys.Where(key => !live.Contains(key)).ToList())
          myCollected.Remove(gone);
        var own = new List<IValidator>();
        lock (myOwner.myValidators)
          foreach (var control in Controls(myRoot).Skip(1))
            if (myOwner.myValidators.TryGetValue(control, out var validator))
              own.AddRange(validator.Validators);
        return myCollected.Values.SelectMany(validators => validators).Concat(own).Concat(Validators);
      }

      private void Recompute()
      {
        var failed = All().Where(validator => !validator.IsValid).Select(validator => validator.Severity).ToList();
        var severity = failed.Count == 0 ? ValidatorSeverity.None : failed.Max();
        if (severity == Severity) return;
        Severity = severity;
        SeverityChanged?.Invoke(this, EventArgs.Empty);
      }

      private static IEnumerable<Control> Controls(Control root)
      {
        yield return root;
        foreach (Control child in root.Controls)
          foreach (var control in Controls(child))
            yield return control;
      }
    }
  }
}
