/*
 * Extension methods that add settings-bound controls to a BeSimpleOptionsPage: a radio group and a
 * text box, each tied to the settings entry chosen by a lambda. Both follow the same order: create
 * a lifetime-scoped Property, bind it to the entry through the page's OptionsSettingsSmartContext,
 * build the control from that property, place the control, and register the description as a
 * search keyword.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.DataFlow;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Validation;
using JetBrains.IDE.UI.Options;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Host.Platform.Icons;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.dotCover.RiderPlugin.Backend.Options
{
  internal static class BeSimpleOptionsPageExtentions
  {
    public static void AddRadioOption<TKeyClass, TEntryMemberType>(
      this BeSimpleOptionsPage optionsPage, Lifetime lifetime, string description,
      Expression<Func<TKeyClass, TEntryMemberType>> lambdaExpression,
      Func<TEntryMemberType, string> present, IList<TEntryMemberType> values)
    {
      // The property lives only as long as the given lifetime, so both the binding and the radio
      // group end with it.
      var operationType = new Property<TEntryMemberType>(lifetime, "BeSimpleOptionsPageExtentions.RadioOptionProperty");
      optionsPage.OptionsSettingsSmartContext.SetBinding(lifetime, lambdaExpression, operationType);
      // The present function turns each value into its label; the group offers only the entries of
      // values.
      var beControl = operationType.GetBeRadioGroup(lifetime, description, values, present);
      optionsPage.AddControl(beControl);
      optionsPage.AddKeyword(description);
    }


    public static void AddTextBox<TKeyClass>(this BeSimpleOptionsPage optionsPage, Lifetime lifetime,
      string description,
      Expression<Func<TKeyClass, string>> lambdaExpression, BeSpanGrid? toGrid = null,
      Func<string, string?>? validate = null, IconHost? iconHost = null)
    {
      var text = new Property<string?>(lifetime, "BeSimpleOptionsPageExtentions.TextBoxProperty");
      optionsPage.OptionsSettingsSmartContext.SetBinding(lifetime, lambdaExpression, text);
      // The docked validation style is chosen here even when no validation rule is added later.
      BeTextBox? beTextBox = text.GetBeTextBox(lifetime, false, ValidationStyle.DOCKED_TEXTBOX_BUTTON);
      if (validate != null)
      {
        // With no iconHost, iconModel stays null and the rule is attached without an error icon.
        IconModel? iconModel = iconHost?.Transform(CommonThemedIcons.Error.Id);
        beTextBox = beTextBox.WithValidationRule(lifetime, validate, iconModel);
      }

      BeControl beControl = beTextBox.WithDescription(description, lifetime);
      // Given a grid, the control goes into a new row there instead of onto the page, but the
      // keyword is still added to the page.
      if (toGrid == null)
        optionsPage.AddControl(beControl);
      else
        toGrid.AddColumnElementToNewRow(beControl);
      optionsPage.AddKeyword(description);
    }
  }
}
