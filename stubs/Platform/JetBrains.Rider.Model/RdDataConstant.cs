// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.RdDataConstant, BeControlConstant): a key of
// the front end's data context; for a control, the control's id and the id of the control that encloses it. Plain.
namespace JetBrains.Rider.Model
{
  public abstract class RdDataConstant
  {
  }

  public class BeControlConstant : RdDataConstant
  {
    /// <param name="controlId">The ids of the selected items of the control.</param>
    public BeControlConstant(System.Collections.Generic.List<string> controlId, string enclosingControlId)
    {
      ControlId = controlId;
      EnclosingControlId = enclosingControlId;
    }

    public System.Collections.Generic.List<string> ControlId { get; }
    public string EnclosingControlId { get; }

    public override string ToString() => EnclosingControlId + "/" + string.Join(",", ControlId);
  }
}
