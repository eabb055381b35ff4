/*
 * A diagram group node that stands for an assembly. Its name and validity are read live from the
 * assembly. It has no edges and holds a mutable set of nested diagram elements and a settable
 * level. Two group nodes are equal when they wrap equal assemblies.
 */
using System.Collections.Generic;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
    public class AssemblyGroupNode : IDiagramGroupNode
    {
        private readonly IAssembly myAssembly;
        private int myLevel;

        public AssemblyGroupNode(IAssembly assembly)
        {
            myAssembly = assembly;
        }

        public string Name
        {
            get { return Assembly.Name; }
        }

        public bool IsValid
        {
            // Validity always follows the assembly; the setter only throws.
            get { return Assembly.IsValid(); }
            set { throw new System.NotImplementedException("setting IsValid for ProjectFolderGroupNode"); }
        }

        
        /// <summary>
        /// Both edge collections return a shared empty list, so this node never has edges of its
        /// own.
        /// </summary>
        public ICollection<IDiagramGraphEdge> Outcoming
        {
            get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
        }

        public ICollection<IDiagramGraphEdge> Incoming
        {
            get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
        }

        public void Dump(System.IO.TextWriter writer)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// A hash set, so adding the same nested element twice keeps one copy.
        /// </summary>
        private readonly JetHashSet<IDiagramGraphElement> myNestedElements = new JetHashSet<IDiagramGraphElement>();

        public ICollection<IDiagramGraphElement> NestedElements
        {
            get { return myNestedElements; }
        }

        /// <summary>
        /// A plain stored value that is never computed here and starts at zero.
        /// </summary>
        public int Level
        {
            get { return myLevel; }
            set { myLevel = value; }
        }

        public IAssembly Assembly
        {
            get { return myAssembly; }
        }

        #region Equals/hashcode
        /// <summary>
        /// The static object.Equals handles either assembly being null.
        /// </summary>
        protected bool Equals(AssemblyGroupNode other)
        {
            return Equals(Assembly, other.Assembly);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((AssemblyGroupNode)obj);
        }

        public override int GetHashCode()
        {
            // A null assembly hashes to 0, which stays consistent with Equals treating two null
            // assemblies as equal.
            return Assembly == null ? 0 : Assembly.GetHashCode();
        }
        #endregion
    }
}
