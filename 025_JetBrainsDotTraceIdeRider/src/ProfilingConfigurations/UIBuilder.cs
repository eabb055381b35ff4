/*
 * Builds the Rider editor panel for one profiling configuration: a name box, one row per control
 * produced from a configuration node tree, and an optional "unavailable" notice. BuildTypeLines
 * walks the tree depth-first and turns header, start-mode, boolean and enum nodes into controls.
 * It descends only into nodes of other kinds. Each bound control reads its first value by
 * reflection from the configuration's info, standalone argument or core options object, and writes
 * user changes back through a subscription tied to the given lifetime. Labels come from a table
 * keyed by node type, so any node type that becomes a header, checkbox or combo box needs an entry
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Info;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Configurations;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Profiler.Windows.Info.Presenter;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Profiler.Windows.Argument.Presenter;
using JetBrains.Reflection;
using StartModeNode = JetBrains.Profiler.Configurations.StartMode;
using JetBrains.DotTrace.DataStructures.resources.DotTraceCore.ThemedIcons;

namespace JetBrains.DotTrace.Ide.Rider.ProfilingConfigurations
{
    public static class UIBuilder
    {
        /// <summary>
        /// Run and Attach each have their own message, and any other action value throws.
        /// </summary>
        public static string GetConfigurationUnavailableText(ProfilingAction action)
        {
            switch (action)
            {
                case ProfilingAction.Run:
                    return "This profiling configuration does not apply to the selected run configuration";
                case ProfilingAction.Attach:
                    return "This profiling configuration does not apply when attaching to a process";
                default:
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }

        /// <summary>
        /// Looked up by the node's exact runtime type, so a subclass of a listed node needs its own
        /// entry. TimeMeasurement and StartMode are constants, so using them here before their
        /// declaration is valid. The three meter kind types share one label.
        /// </summary>
        static readonly Dictionary<Type, string> ourDescriptions = new Dictionary<Type, string>
        {
            {typeof(ProfileChildProcesses), StandaloneArgumentPresenter.GetProfileChildProcessesName(true)},

            {typeof(EnableJitInlining), PerformanceInfoPresenter.GetEnableJitInliningName(true)},
            {typeof(PrecisionMode), PerformanceInfoPresenter.GetPrecisionModeName(true)},
            {typeof(SamplingMeterKinds), TimeMeasurement},
            {typeof(SamplingMeterKindsLinux), TimeMeasurement},
            {typeof(TracingMeterKinds), TimeMeasurement},

            {typeof(StartModeNode), StartMode},

            {typeof(EnableTpl), TimelineInfoPresenter.GetEnableTplName(true)},
            {typeof(EnableDebugOutput), TimelineInfoPresenter.GetEnableDebugOutputName(true)},
            {typeof(EnableNativeAllocations), TimelineInfoPresenter.GetEnableNativeAllocationsName(true)},
        
            {typeof(AdvancedHeader), "Advanced"},
        };

        /// <summary>
        /// Holds the three objects a value node may bind to; GetBinding tries them in field order.
        /// </summary>
        private struct ConfigurationAssignmentInfo
        {
            public IInfo info;
            public StandaloneArgument argument;
            public CoreOptions coreOptions;
        }

        /// <summary>
        /// BindTo maps a target type to a field or property name. Info is checked first, then the
        /// argument, then the core options, and the first runtime type found in the map wins. For
        /// example, if both the info and the core options types are present, the info object is
        /// returned. If none matches, this throws.
        /// </summary>
        private static (object, string) GetBinding(IValue value, ref ConfigurationAssignmentInfo assignmentInfo)
        {
            if (value.BindTo.TryGetValue(assignmentInfo.info.GetType(), out var description))
            {
                return (assignmentInfo.info, description);
            }

            if (value.BindTo.TryGetValue(assignmentInfo.argument.GetType(), out description))
            {
                return (assignmentInfo.argument, description);
            }

            if (value.BindTo.TryGetValue(assignmentInfo.coreOptions.GetType(), out description))
            {
                return (assignmentInfo.coreOptions, description);
            }

            throw new ApplicationException("Can't find binding target for type " + value.GetType().Name);
        }
        
        /// <summary>
        /// Gives display text for enum values, keyed by enum type. The combo box item presenter
        /// indexes this table by the node's enum type, so each enum used by an enum node needs an
        /// entry here.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, string>> ourEnumValueDescriptions = new Dictionary<Type, Func<object, string>>
        {
            {typeof(MeterKind), k => PerformanceInfoPresenter.GetMeterKindName((MeterKind) k)},
        };

        private const string TimeMeasurement = "Time measurement";
        private const string StartMode = "Start Mode";
        
        /// <summary>
        /// Shown above the children of any node whose type is in ourWarningConfigurations.
        /// </summary>
        private static readonly string ourWarningText = "Warning: Due to .NET Core limitations, sampling profiling is not stable on .NET Core 3.0 or earlier. The profiled application may hang or crash during profiling.";
        /// <summary>
        /// The first color is the light theme variant and the second is the dark one.
        /// </summary>
        private static readonly AbstractColor ourWarningColor = new DualColor(new RgbaColor(255, 248, 209, 255), new RgbaColor(29, 56, 87, 255));
        private static readonly HashSet<Type> ourWarningConfigurations = new HashSet<Type>
        {
            typeof(SamplingLinuxExperimental)
        };

        private const string ControlProfilingManually = "Control profiling manually";
        private const string ControlProfilingViaApi = "Control profiling via API";
        /// <summary>
        /// Stacks the name row, which fits its content, above a two-column span grid that fills the
        /// remaining space and holds one row per control from BuildTypeLines. The unavailable
        /// notice goes at the bottom.
        /// </summary>
        [NotNull]
        public static BeControl BuildEditorBeControl(Lifetime typeLifetime,
            Node typeRoot,
            ConfigurationEntry entry,
            string unavailableText,
            IconHostBase iconHost)
        {
            var nameField = entry.Name.GetBeTextBox(typeLifetime);
            var nameLabelWithField = BeControls.GetGrid(GridOrientation.Horizontal,
                ("Name: ".GetBeLabel(), BeSizingType.Fit),
                (nameField, BeSizingType.Fill));
            var innerGrid = BeControls.GetSpanGrid("auto,*", BeMarginType.Tab12);


            foreach (var typeLine in BuildTypeLines(typeLifetime, typeRoot, entry.Configuration))
            {
                innerGrid.AddColumnElementToNewRow(typeLine);
            }
            var mainGrid = BeControls
                .GetEmptyGrid(GridOrientation.Vertical, BeMarginType.Tab12)
                .AddElements((nameLabelWithField, BeSizingType.Fit),
                    (innerGrid, BeSizingType.Fill));
            // A null text means the configuration applies. Otherwise a header separator and the
            // text with the "not available" icon are added below the settings.
            if (unavailableText != null)
            {
                var warningGrid = BeControls
                    .GetEmptyGrid(GridOrientation.Vertical)
                    .AddElements(
                        new BeHeader(),
                        unavailableText.GetBeLabel(iconHost.Transform(DotTraceCoreThemedIcons.ProfilingNotAvailable.Id))
                        );
                mainGrid.AddElement(warningGrid, BeSizingType.Fit);
            }

            return mainGrid;
        }

        /// <summary>
        /// Walks the tree with an explicit stack instead of recursion, which gives a pre-order
        /// traversal. Controls come out in the same top-to-bottom order as the nodes in the tree.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        private static List<BeControl> BuildTypeLines(
            Lifetime typeLifetime,
            Node typeRoot,
            ProfileConfiguration config)
        {
            
            var info = config.Info;
            var argument = config.Argument as StandaloneArgument;
            var coreOptions = config.CoreOptions as CoreOptions;
            var rootConfiguration = new ConfigurationAssignmentInfo
            {
                info = info,
                argument = argument,
                coreOptions = coreOptions
            };
            
            
            var typeControls = new List<BeControl>();
            var stack = new Stack<Node>();
            stack.Push(typeRoot);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                var nodeType = node.GetType();
                var baseType = nodeType.BaseType;

                // Header, start-mode, boolean and enum nodes are treated as leaves, so their
                // children are never pushed onto the stack.
                switch (node)
                {
                    case AdvancedHeader header:
                    {
                        var description = ourDescriptions[nodeType];
                        var beHeader = BeControls.GetHeader(description);
                        typeControls.Add(beHeader);
                        
                        break;
                    }
                    case StartModeNode startMode:
                    {
                        // StartModeLines is a lazy iterator, and AddRange enumerates it here; its
                        // subscriptions and controls are created only at that point.
                        var startModeControls = StartModeLines(typeLifetime, node, startMode, coreOptions, info);
                        typeControls.AddRange(startModeControls);
                        break;
                    }
                    case BooleanValueNode boolValue:
                    {
                        var (bindTarget, bindTargetFieldName) = GetBinding(boolValue, ref rootConfiguration);
                        var description = ourDescriptions[nodeType];
                        var checkbox = BoundCheckbox(typeLifetime, nodeType.Name, description, bindTarget, bindTargetFieldName);
                        typeControls.Add(checkbox);
                        break;
                    }
                    case IEnumValue enumValue:
                    {
                        // The enum type is taken from the first generic argument of the node's
                        // direct base type. An enum node therefore has to derive directly from a
                        // generic base whose first argument is an enum, or this line fails or the
                        // check below throws.
                        var enumGenericElementType = baseType.GetGenericArguments()[0];
                        if (enumGenericElementType.IsEnum)
                        {
                            var enumType = enumGenericElementType;
                            var (bindTarget, bindTargetFieldName) = GetBinding(enumValue, ref rootConfiguration);
                            // Each allowed value is converted to the enum type through its name,
                            // so values stored as strings or as enum members both work.
                            var enumValues = enumValue.Values.Select(o => Enum.Parse(enumType, o.ToString()));
                            var label = BeControls.GetRichText();
                            label.SetText(ourDescriptions[nodeType]);
                            // The first selection is the bound field's current value, parsed by
                            // name into the same enum type. Each new selection is written back to
                            // that field.
                            var comboBox = BeControls.GetComboBox(typeLifetime, enumValues,
                                (itemLifetime, element, properties) => PresentComboboxItem(ourEnumValueDescriptions[enumType](element)),
                                Enum.Parse(enumType, bindTarget.GetDynamicFieldOrProperty(bindTargetFieldName).ToString()), "", v => bindTarget.SetDynamicFieldOrProperty(bindTargetFieldName, v));
                            typeControls.Add(
                                BeControls.GetGrid(GridOrientation.Horizontal,
                                    (label, BeSizingType.Fit),
                                    (comboBox, BeSizingType.Fill))
                                );
                        }
                        else
                        {
                            throw new InvalidOperationException($"Invalid generic type {enumGenericElementType}. Enum type is expected.");
                        }
                        break;
                    }

                    default:
                        // Any warning is added before this node's children, so it appears above
                        // their controls.
                        if (ourWarningConfigurations.Contains(nodeType))
                        {
                            var warningLabel = ourWarningText.GetBeLabel(null, true).WithColor(ourWarningColor);
                            var padding = BeMarginType.Tab12;
                            var warningLabelWithMargins = warningLabel.WithMargin(BeMargins.Create(padding, padding, padding, padding)).WithColor(ourWarningColor);
                            typeControls.Add(warningLabelWithMargins);
                        }

                        if (node.Children != null)
                        {
                            // Children are pushed in reverse so they pop in their original order.
                            // For children A, B, C the pushes are C, B, A, so A is handled first.
                            for (var i = node.Children.Count - 1; i >= 0; i--)
                            {
                                stack.Push(node.Children[i]);
                            }
                        }

                        break;
                }
            }

            return typeControls;
        }

        private static BeControl PresentComboboxItem(string text)
        {
            // Indents each combo box item's text by two Tab4 units on the left.
            return text.GetBeLabel().WithMargin(BeMargins.Create((BeMarginType.Tab4, 2), default, default, default));
        }

        /// <summary>
        /// Produces a "manual" radio button, an indented "start immediately" checkbox and an "API"
        /// radio button. The radio buttons are bound to the core options' control-kind field and
        /// the checkbox to the info object, each through the node's bind maps. The checkbox is
        /// enabled only while manual mode is selected.
        /// </summary>
        private static IEnumerable<BeControl> StartModeLines(Lifetime lifetime, Node node, StartModeNode startMode, CoreOptions coreOptions, IInfo info)
        {
            var controlKindFieldName = startMode.UseApiBindTo[coreOptions.GetType()];
            var controlKind = (ControlKind) coreOptions.GetDynamicFieldOrProperty(controlKindFieldName);

            var startImmediatelyFieldInfoName = startMode.StartImmediatelyBindTo[info.GetType()];

            // Any control kind other than ApiControl starts with the manual radio button selected.
            var isProfilingViaApi = controlKind == ControlKind.ApiControl;

            var manualMode = BeControls.GetRadioButton(ControlProfilingManually, !isProfilingViaApi);
            // Only the manual button writes the field: checked stores Manual and unchecked stores
            // ApiControl. Selecting the API button changes the field because single selection
            // unchecks manual.
            manualMode.Property.Advise(lifetime, v => coreOptions.SetDynamicFieldOrProperty(controlKindFieldName, v ? ControlKind.Manual : ControlKind.ApiControl));
            
            var startImmediately = BoundCheckbox(lifetime, node.GetType().Name, PerformanceInfoPresenter.GetStartImmediatelyName(true), info, startImmediatelyFieldInfoName);
            // Mirrors the manual button's checked state into the checkbox's Enabled property for
            // the lifetime.
            manualMode.Property.FlowIntoRd(lifetime, startImmediately.Enabled);

            var apiMode = BeControls.GetRadioButton(ControlProfilingViaApi, isProfilingViaApi);
            new[] {manualMode, apiMode}.SetSingleSelection(lifetime);

            yield return manualMode;
            yield return startImmediately.WithMargin(BeMargins.Create((BeMarginType.Indent, 1), default, default, default));
            yield return apiMode;
        }

        private static BeCheckbox BoundCheckbox(Lifetime lifetime, string controlId, string description, object @object, string fieldName)
        {
            // The bound member must hold a bool, or this cast throws. The checkbox starts in that
            // state, and every toggle is written back while the lifetime lasts.
            var isChecked = (bool) @object.GetFieldOrPropertyValue(fieldName);
            var checkbox = BeControls.GetCheckBox(description, controlId, default(Lifetime), true, isChecked);
            checkbox.Property.Advise(lifetime, b => @object.SetDynamicFieldOrProperty(fieldName, b));
            return checkbox;
        }
    }
}
