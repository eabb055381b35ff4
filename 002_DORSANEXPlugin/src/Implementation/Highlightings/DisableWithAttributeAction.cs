/*
 * A quick-fix action that suppresses a reported check by adding a suppression attribute to the
 * class member that contains the check's marker. ExecutePsiTransaction finds that member in the C#
 * PSI file and looks up the attribute type available to it. It then builds the attribute, with a
 * message made of the check id and description under the plugin's category, and appends it. If any
 * lookup fails, the code is left unchanged and the returned callback shows a tooltip; on success
 * the callback triggers reanalysis of the sequence point.
 */
using System;
using DORSANEX.Plugin.PsiComponents;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.DocumentModel;
using JetBrains.ReSharper.Feature.Services.Bulbs;
using JetBrains.ReSharper.Intentions.CSharp.DisableWarning;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.TextControl;

namespace DORSANEX.Plugin.Implementation.Highlightings
{
	public class DisableWithAttributeAction : BulbActionBase
	{
		/// <summary>
		/// The check id and description are joined into the attribute's message text in
		/// CreateSuppressAttribute.
		/// </summary>
		[NotNull] private readonly string myCheckId;
		[NotNull] private readonly string myCheckDescription;
		[NotNull] private readonly SequencePointInfo mySequencePointInfo;
		/// <summary>
		/// Optional; passed as given to the attribute helper, so it may be null.
		/// </summary>
		[CanBeNull] private readonly string myMessageId;

		public DisableWithAttributeAction(string text, string checkId, string checkDescription, SequencePointInfo sequencePointInfo, string messageId = null)
		{
			myCheckId = checkId;
			myCheckDescription = checkDescription;
			mySequencePointInfo = sequencePointInfo;
			myMessageId = messageId;
			Text = text;
		}

		public override string Text { get; }

		/// <summary>
		/// Returns either the member or an error text, never both. The result can be any class
		/// member declaration that contains the start of the range, found through the C# PSI file
		/// for that range.
		/// </summary>
		private static (IClassMemberDeclaration method, string error) FindContainingMethod(DocumentRange documentRange, JetBrains.ProjectModel.ISolution solution)
		{
			var file = solution.GetPsiServices().GetPsiFile<CSharpLanguage>(documentRange);
			if (file == null)
				return (null, "Can't open file");

			// Converts the document range into the PSI file's own offsets before looking up the
			// containing node.
			var range = file.Translate(documentRange);
			var method = file.GetContainingNodeAt<IClassMemberDeclaration>(range.StartOffset);
			if (method == null)
				return (null, "Range is not inside class member declaration");

			return (method, null);
		}

		protected override Action<ITextControl> ExecutePsiTransaction(JetBrains.ProjectModel.ISolution solution, IProgressIndicator progress)
		{
			var (method, error) = FindContainingMethod(mySequencePointInfo.Marker.DocumentRange, solution);
			// No PSI change is made on error; the returned callback only shows the message as a
			// tooltip in the text control.
			if (error != null)
				return textControl => ShowTooltip(textControl, error);

			var suppressAttributeType =
				DisableBySuppressMessageHelper.FindSuppressMessageAttribute(method);

			// A null type means the project has no suppression attribute to use, so the action
			// stops with a tooltip.
			if (suppressAttributeType == null)
				return textControl => ShowTooltip(textControl, "SuppressMessageAttribute is not supported in this project");

			// The factory is taken from the member itself, so the attribute is created for that
			// member's file and module.
			var elementFactory = CSharpElementFactory.GetInstance(method, true);
			var suppressAttribute = CreateSuppressAttribute(elementFactory, suppressAttributeType);
			DisableBySuppressMessageHelper.AppendAttribute(elementFactory, method, suppressAttribute);
			// Reanalysis runs in the returned callback rather than inside the PSI change itself.
			return _ =>
			{
				mySequencePointInfo.ReanalyzeAction();
			};
		}

		[NotNull]
		private IAttribute CreateSuppressAttribute(CSharpElementFactory factory, ITypeElement suppressAttributeType)
		{
			// Example: check id A1 with description B gives the message "A1: B".
			var message = myCheckId + ": " + myCheckDescription;
			return DisableBySuppressMessageHelper.CreateSuppressAttribute(factory, suppressAttributeType, message, CodebaseFilterService.DorsanexCategory, myMessageId);
		}
	}
}
