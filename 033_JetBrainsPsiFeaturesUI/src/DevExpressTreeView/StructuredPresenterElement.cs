/*
 * Renders one tree node as a horizontal row of WPF elements: icons placed before the text, then
 * the rich text, then icons placed after it, with small spacers between them. A change to the
 * StructuredPresenter property or to DataContext does not rebuild the row directly; it hands the
 * rebuild to the delegate supplied at construction. Each rebuild asks the presenter to fill a
 * fresh PresentableItem for the TreeModelNode held in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.TreeView.Impl;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.UI.Controls;
using JetBrains.UI.Icons;
using JetBrains.Util.dataStructures;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
	/// <summary>
	/// Represents a single element in a tree.
	/// </summary>
	public class StructuredPresenterElement : CustomVisualsControl<StackPanel>
	{
		public static readonly DependencyProperty StructuredPresenterProperty =
			DependencyProperty.Register("StructuredPresenter", typeof(StructuredPresenter<TreeModelNode, IPresentableItem>), typeof(StructuredPresenterElement), new PropertyMetadata(null, OnStructuredPresenterChanged));

		/// <summary>
		/// Takes a key string and the work to run; every property-driven rebuild goes through it,
		/// and its bool result is ignored here.
		/// </summary>
		private readonly Func<string, Action<bool>, bool> myReentrancyGuardExecuteOrQueueOrMerge;

		public StructuredPresenter<TreeModelNode, IPresentableItem> StructuredPresenter
		{
			get { return (StructuredPresenter<TreeModelNode, IPresentableItem>)GetValue(StructuredPresenterProperty); }
			set { SetValue(StructuredPresenterProperty, value); }
		}

		public StructuredPresenterElement([NotNull] Func<string, Action<bool>, bool> reentrancyGuardExecuteOrQueueOrMerge)
		{
			this.myReentrancyGuardExecuteOrQueueOrMerge = reentrancyGuardExecuteOrQueueOrMerge;
			Panel.Orientation = Orientation.Horizontal;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Both values feed Update, so a change to either schedules a rebuild under the same
			// key string.
			if (e.Property == StructuredPresenterProperty || e.Property == DataContextProperty)
				myReentrancyGuardExecuteOrQueueOrMerge("StructuredPresenterElement.Update()", _ => Update());
		}

		private static void OnStructuredPresenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private void Update()
		{
			// Clearing comes first, so a missing presenter or node leaves the row empty instead of
			// showing stale content.
			Panel.Children.Clear();
			if (StructuredPresenter == null)
				return;

			TreeModelNode node = DataContext as TreeModelNode;
			if (node == null)
				return;

			FrugalLocalList<UIElement> tail = new FrugalLocalList<UIElement>();

			PresentableItem item = new PresentableItem();
			// A new item and a default PresentationState are used on each rebuild, so nothing
			// carries over from earlier updates.
			StructuredPresenter.UpdateItem(node, item, new PresentationState());
			for (int i = 0; i < item.Images.Count; i++)
			{
				PresentableItemImage image = item.Images[i];
				if (image.Placement == ImagePlacement.ImageBeforeText)
				{
					tail.Add(new ThemedIconViewImage(image.Icon)
						         {
							         VerticalAlignment = VerticalAlignment.Center,
									 ToolTip = image.ToolTipText
						         });
				}
			}
			tail.Add(new RichTextPresenter(item.RichText) { VerticalAlignment = VerticalAlignment.Center });
			// After-text images are walked from last to first: with images A then B both after the
			// text, the row reads text, B, A.
			for (int i = item.Images.Count - 1; i >= 0; i--)
			{
				PresentableItemImage image = item.Images[i];
				if (image.Placement == ImagePlacement.ImageAfterText)
				{
					tail.Add(new ThemedIconViewImage(image.Icon)
					         {
								 ToolTip = image.ToolTipText
							 });
				}
			}

			// A 3x3 empty element goes between neighbours but not before the first, so three items
			// give five children.
			for (int i = 0; i < tail.Count; i++)
			{
	            if (i > 0)
		            Panel.Children.Add(new FrameworkElement { Width = 3, Height = 3 });
				Panel.Children.Add(tail[i]);
			}
		}
	}
}
