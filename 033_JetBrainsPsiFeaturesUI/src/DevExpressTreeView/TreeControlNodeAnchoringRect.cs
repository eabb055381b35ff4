/*
 * Tracks the client-area rectangle of a DevExpress TreeList row so that popups can be placed
 * against it. It either follows a fixed node or, when built without one, follows the tree's
 * focused node and recomputes on each SelectionChanged while the lifetime lasts. UpdateAnchor
 * writes the row's data bounds into the base Rectangle, or an empty rect when there is no node or
 * row info. ClientToScreen pairs this anchor with the tree's window rectangle to give screen
 * coordinates. When the lifetime ends, the held references are cleared; after that, updates do
 * nothing and ClientToScreen throws.
 */
using System;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using JetBrains.Annotations;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.UI;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
	public class TreeControlNodeAnchoringRect : AnchoringRect
	{
		[CanBeNull] private TreeListColumn myColumn;
		[CanBeNull] private TreeListNode myNode;
		/// <summary>
		/// Nulled when the lifetime ends; UpdateAnchor and ClientToScreen treat null as the
		/// disposed state.
		/// </summary>
		private TreeList myTreeControl;

		public TreeControlNodeAnchoringRect([NotNull] Lifetime lifetime, [NotNull] TreeList treeControl, [NotNull] TreeListNode node, [CanBeNull] TreeListColumn column) 
			: this(lifetime, treeControl, node, column, false)
		{
		}

		public TreeControlNodeAnchoringRect([NotNull] Lifetime lifetime, [NotNull] TreeList treeControl, [NotNull] TreeListNode node)
			: this(lifetime, treeControl, node, null, false)
		{
		}

		// ReSharper disable MemberCanBeProtected.Global
		protected TreeControlNodeAnchoringRect([NotNull] Lifetime lifetime, [NotNull] TreeList treeControl, TreeListNode node, TreeListColumn column, bool isNodeNullable) 
			: base(lifetime)
			// ReSharper restore MemberCanBeProtected.Global
		{
			if (treeControl == null) throw new ArgumentNullException("treeControl");
			// Only CreateFromSelectionDynamic passes true here; every other path requires a node.
			if (!isNodeNullable && node == null) throw new ArgumentNullException("node");

			myTreeControl = treeControl;
			myNode = node;
			myColumn = column;
			myLifetime.AddAction(() =>
			                     {
				                     myTreeControl = null;
				                     myNode = null;
				                     myColumn = null;
			                     });

			// A null node means the anchor follows focus, so only then is SelectionChanged
			// subscribed, and the bracket unsubscribes when the lifetime ends.
			if (myNode == null)
				myLifetime.AddBracket(
					() => { treeControl.SelectionChanged += OnSelectionChanged; },
					() => { treeControl.SelectionChanged -= OnSelectionChanged; });

			// Computed once here so Rectangle is valid as soon as construction finishes; a fixed
			// node is not recomputed afterwards.
			UpdateAnchor();
		}

		[NotNull]
		public static Anchoring2D[] DefaultAnchoringDispositions
		{
			get
			{
				// A new array is built on every read, so a caller that changes it affects no other
				// caller.
				return new[]
				       {
					       new Anchoring2D(Anchoring.NearInside, Anchoring.FarOutside), 
					       new Anchoring2D(Anchoring.NearInside, Anchoring.NearOutside), 
					       new Anchoring2D(Anchoring.MiddleInside, Anchoring.MiddleInside),
				       };
			}
		}

		public static TreeControlNodeAnchoringRect CreateFromNodeStatic(Lifetime lifetime, TreeList treeControl, TreeListNode node)
		{
			return new TreeControlNodeAnchoringRect(lifetime, treeControl, node, null, false);
		}

		public static TreeControlNodeAnchoringRect CreateFromSelectionDynamic(Lifetime lifetime, TreeList treeControl)
		{
			return new TreeControlNodeAnchoringRect(lifetime, treeControl, null, null, true);
		}

		/// <summary>
		/// Converts the node anchor to screen coordinates.
		/// </summary>
		[NotNull]
		public NestedAnchoringRect ClientToScreen([NotNull] Lifetime lifetime, [NotNull] IWindowsHookManager hookman)
		{
			if (lifetime == null) throw new ArgumentNullException("lifetime");
			if (hookman == null) throw new ArgumentNullException("hookman");
			if (myTreeControl == null)
				throw new ObjectDisposedException(GetType().AssemblyQualifiedName);

			// The nested rect lives only while both this anchor's lifetime and the caller's are
			// alive.
			Lifetime lifetimeNested = DataFlow.Lifetimes.CreateIntersection(myLifetime, lifetime);
			return new NestedAnchoringRect(
				lifetimeNested,
				this,
				new WindowAnchoringRect(lifetimeNested, myTreeControl, hookman)
				);
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			UpdateAnchor();
		}

		private void UpdateAnchor()
		{
			if (myTreeControl == null)
				return;

			// A fixed node wins; in dynamic mode the tree's current focused node is used.
			TreeListNode node = myNode ?? myTreeControl.FocusedNode;
			if (node == null)
			{
				Rectangle.Value = new System.Windows.Rect();
				return;
			}

			// A node with no row info gets the same empty rect as no node at all.
			RowInfo rowInfo = myTreeControl.ViewInfo.RowsInfo[node];
			if (rowInfo == null)
			{
				Rectangle.Value = new System.Windows.Rect();
				return;
			}

			// The row's data area, converted to a WPF Rect, becomes the anchor.
			Rectangle.Value = CrossFramework.SizeAndLength.ToAvalonRect96(rowInfo.DataBounds);
		}
	}
}
