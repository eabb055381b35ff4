/*
 * Holds usage counts per referenced project for one owner project. The constructor seeds an entry
 * of 0 for each module reference that resolves to a project, so referenced but unused projects
 * still appear. Increment adds one for each counted usage.
 */
using System.Collections.Generic;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  public class ProjectReferencesCoupling
  {
    private readonly IProject myOwner;
    private readonly Dictionary<IProject, int> myReferencesWeight;

    public ProjectReferencesCoupling(IProject owner)
    {
      myOwner = owner;
      myReferencesWeight = new Dictionary<IProject, int>();
      foreach (var projectToModuleReference in owner.GetAllModuleReferences())
      {
        if (projectToModuleReference.ResolveResult()
          is IProject projectReference)
          myReferencesWeight[projectReference] = 0;
      }
    }
    
    public Dictionary<IProject, int> ReferencesWeight
    {
      get { return myReferencesWeight; }
    }
    

    public IProject Owner
    {
      get { return myOwner; }
    }
    
    /// <summary>
    /// A project that is not among the resolved references gets an entry on first use; for example,
    /// two calls for such a project leave its count at 2. Nothing is locked here, so callers must
    /// serialize calls.
    /// </summary>
    public void Increment(IProject referencedProject)
    {
      if (!myReferencesWeight.ContainsKey(referencedProject))
      {
        myReferencesWeight.Add(referencedProject, 0);
      }
      int currentValue = myReferencesWeight[referencedProject];
      currentValue++;
      myReferencesWeight[referencedProject] = currentValue;
    }
  }
}
