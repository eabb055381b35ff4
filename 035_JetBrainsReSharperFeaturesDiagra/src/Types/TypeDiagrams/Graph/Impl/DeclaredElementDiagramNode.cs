/*
 * Base diagram node for a declared element. It holds the element through an envoy so the element
 * can be re-resolved later. The name, module, solution and hash code are captured once in the
 * constructor. DeclaredElement re-resolves under the shell read lock and returns null once the
 * element cannot be restored. IsPsiValid builds on that result, and equality rests on the cached
 * hash code.
 */
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.ProjectModel;
using JetBrains.Annotations;

using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl
{
	public class DeclaredElementDiagramNode : DiagramGraphNode, IDeclaredElementNode, ISolutionHolderNode
	{
		private readonly string myName;
		private IModule myModule;
		/// <summary>
		/// The envoy keeps a way to get the element back rather than pinning a single instance.
		/// </summary>
		private readonly DeclaredElementEnvoy<IClrDeclaredElement> myDeclaredElementEnvoy;
	    private ISolution mySolution;
		/// <summary>
		/// Captured at construction, so the hash stays fixed even after the element changes or goes
		/// invalid.
		/// </summary>
		private readonly int myCachedHashCode;
	    private readonly IShellLocks myShellLocks;

		public DeclaredElementDiagramNode(IClrDeclaredElement declaredElement)
		{
			myDeclaredElementEnvoy =
				new DeclaredElementEnvoy<IClrDeclaredElement>(declaredElement, null);


			myCachedHashCode = declaredElement.GetHashCode();
			myName = declaredElement.ShortName;
			myModule = declaredElement.Module.ContainingProjectModule;
			// IsValid asigned to true on purpose.
		    IsValid = true;

		    mySolution = declaredElement.GetSolution();
			myShellLocks = Shell.Instance.Locks;
		}

		public override string Name
		{
			get { return myName; }
		}

		/// <summary>
		/// Null when the envoy can no longer produce a valid element.
		/// </summary>
		[CanBeNull]
		public IClrDeclaredElement DeclaredElement
		{
			get
			{
				IClrDeclaredElement returnValue;
				using (myShellLocks.UsingReadLock())
				{
					returnValue = myDeclaredElementEnvoy.GetValidDeclaredElement();
				}
				return returnValue;
			}
		}

	    public bool IsPsiValid()
	    {
	        // Each read of DeclaredElement takes the read lock and resolves again.
	        return DeclaredElement != null && DeclaredElement.IsValid();
	    }

	    public IModule ContainingModule
		{
			get { return myModule; }
		}

		#region Equals/GetHashCode

		/// <summary>
		/// Two nodes of the same runtime type are equal whenever their cached element hash codes
		/// match.
		/// </summary>
		protected bool Equals(DeclaredElementDiagramNode other)
		{
			return Equals(myCachedHashCode, other.myCachedHashCode);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((DeclaredElementDiagramNode) obj);
		}

		public override int GetHashCode()
		{
			return myCachedHashCode;
		}

		#endregion

        public ISolution Solution
        {
            get
            {
                return mySolution;
            }
        }

        /// <summary>
        /// Clears the solution and module references, after which Solution and ContainingModule
        /// return null.
        /// </summary>
        public void Dispose()
        {
            mySolution = null;
            myModule = null;
        }
	}
}
