using System;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Collections;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Serialization;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.Util;
using JetBrains.Diagnostics;
using JetBrains.Collections.Viewable;
using System.Collections.Generic;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface {
  public class JetDesignerLoader : CodeDomDesignerLoader {
    readonly JetDesignSurface mySurface;
    readonly ISignal<DesignerUpdate> myDesignerUpdate;
    readonly IViewableProperty<ExternalDesignerState> myDesignerState;

    readonly CodeDomLocalizationProvider myLocalizationProvider;
    readonly IServiceContainer myServiceContainer;
    readonly JetResourceService myResourceService;
    JetUndoEngine myUndoEngine;

    /// <summary>
    /// The resource service is kept only if it is a JetResourceService; otherwise the field is
    /// null.
    /// </summary>
    public JetDesignerLoader(JetDesignSurface surface, ISignal<DesignerUpdate> designerUpdate, IViewableProperty<ExternalDesignerState> designerState) {
      mySurface = surface;
      myDesignerUpdate = designerUpdate;
      myDesignerState = designerState;
      myServiceContainer = surface.Container;
      // Mono has no localization provider; without it a form is designed in its default language only.
      try {
        myLocalizationProvider = new CodeDomLocalizationProvider(myServiceContainer, CodeDomLocalizationModel.PropertyReflection);
      } catch (NotImplementedException) {
      }
      TypeResolutionService = myServiceContainer.GetService<ITypeResolutionService>();
      myResourceService = mySurface.GetService<IResourceService>() as JetResourceService;
    }

    /// <summary>
    /// The unit is stored before BeginLoad because the load reads it back through Parse.
    /// </summary>
    public void Load(CodeCompileUnit designerCompileUnit) {
      DesignerCompileUnit = designerCompileUnit;
      mySurface.BeginLoad(this);
    }

    /// <summary>
    /// This overload hands the type straight to the surface's type-based load, so Parse and
    /// DesignerCompileUnit play no part.
    /// </summary>
    public void Load(Type type) {
      mySurface.BeginLoad(type);
    }

    public void Reload(CodeCompileUnit newDesignerCompileUnit) {
      DesignerCompileUnit = newDesignerCompileUnit;
      // NoFlush reloads without first serializing the current design, so Write cannot overwrite
      // the unit that was just stored.
      base.Reload(ReloadOptions.NoFlush);
    }

    CodeCompileUnit DesignerCompileUnit { get; set; }

    /// <summary>
    /// Parse and Write exchange CodeDom objects directly and never read or produce source text, so
    /// no language provider is supplied.
    /// </summary>
    protected override CodeDomProvider CodeDomProvider => null;

    protected override ITypeResolutionService TypeResolutionService { get; }

    protected override void Initialize() {
      // The serialization manager is there once base.Initialize has run (Mono adds it there), and
      // the providers are asked only when serializing.
      base.Initialize();
      var serializationManager = myServiceContainer.GetService<IDesignerSerializationManager>().NotNull("IDesignerSerializationManager != null");
      serializationManager.AddSerializationProvider((IDesignerSerializationProvider)new JetSerializationProvider());
      if (myLocalizationProvider != null)
        serializationManager.AddSerializationProvider(myLocalizationProvider);
      // The engine is added to the surface and then read back into the field used by OnBeginLoad
      // and OnEndLoad.
      mySurface.AddService(new JetUndoEngine(mySurface));
      myUndoEngine = mySurface.GetService<JetUndoEngine>();
    }

    protected override void OnBeginLoad() {
      // Undo is off while loading, so creating the loaded components is not recorded as undoable
      // steps.
      myUndoEngine.EnableUndoRedo = false;
      base.OnBeginLoad();
    }

    protected override CodeCompileUnit Parse() {
      return DesignerCompileUnit;
    }

    protected override void Write(CodeCompileUnit unit) {
      // base.Flush calls this with the freshly serialized design, which keeps DesignerCompileUnit
      // current for the next Parse or Flush.
      DesignerCompileUnit = unit;
    }

    public void ForceFlush() {
      // Setting Modified makes Flush serialize and publish even when nothing changed.
      Modified = true;
      Flush();
    }

    protected override void OnEndLoad(bool successful, ICollection errors) {
      myUndoEngine.EnableUndoRedo = true;
      base.OnEndLoad(successful, errors);
    }

    public override void Flush() {
      // If no post-processor is registered, serialized stays null. The state is set to Completed
      // before the signal fires, so listeners see it already done. When the design is not
      // modified, an update with both values null is fired instead.
      if (Modified) {
        base.Flush();
        var unitPostProcessor = mySurface.GetService<IJetDesignerUnitPostProcessor>();
        var serialized = unitPostProcessor?.Process(DesignerCompileUnit).Serialize();
        var resources = myResourceService.Flush();
        myDesignerState.Value = ExternalDesignerState.Completed;
        myDesignerUpdate.Fire(new DesignerUpdate(serialized, resources?.ToArray()));
      } else {
        myDesignerState.Value = ExternalDesignerState.Completed;
        myDesignerUpdate.Fire(new DesignerUpdate(null, null));
      }
    }
  }
}
