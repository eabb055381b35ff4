/*
 * Checks the static option tree, which runs from the root keyed by OS to the actions, then
 * runtimes, then profiling kinds, then their option leaves. It also checks that every option's
 * binding names a real property of its target type, and that enum options carry an enum type and
 * valid values. Walk visits each node before its children, depth-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Profiler.Configurations;
using JetBrains.Rider.Model;
using Xunit;

namespace JetBrains.Profiler.Configurations.Tests
{
  public class OptionTreeTests
  {
    [Fact]
    public void WindowsLaunchOfNetOffersFourKindsWithTheirOptions()
    {
      // Root.Instance is keyed by OS, its children by action and theirs by runtime, and a runtime
      // entry's children are the profiling kinds.
      var os = (DictNode<ProfilingAction>) Root.Instance.ChildrenDict[Os.Windows];
      var runtimes = (DictNode<Runtime>) os.ChildrenDict[ProfilingAction.Run];
      var kinds = runtimes.ChildrenDict[Runtime.Net].Children;

      Assert.Equal(new[] {"Sampling", "Tracing", "LineByLine", "Timeline"}, kinds.Select(k => k.GetType().Name));

      var tracing = kinds[1].Children;
      Assert.Equal(new[] {"StartMode", "ProfileChildProcesses", "AdvancedHeader", "TracingMeterKinds", "EnableJitInlining", "PrecisionMode"},
        tracing.Select(o => o.GetType().Name));
      // Options are leaves: their Children are null, which Walk treats as empty.
      Assert.All(tracing, o => Assert.Null(o.Children));

      // Index 3 is TracingMeterKinds, which must offer three values.
      var meterKinds = (IEnumValue) tracing[3];
      Assert.Equal(3, meterKinds.Values.Count());
    }

    [Fact]
    public void OnlyWindowsOffersAttach()
    {
      // Only Windows offers Attach; Linux and macOS each offer Profile and nothing else.
      Assert.Contains(ProfilingAction.Attach, ((DictNode<ProfilingAction>) Root.Instance.ChildrenDict[Os.Windows]).ChildrenDict.Keys.ToArray());
      Assert.Equal(new[] {ProfilingAction.Profile}, ((DictNode<ProfilingAction>) Root.Instance.ChildrenDict[Os.Linux]).ChildrenDict.Keys.ToArray());
      Assert.Equal(new[] {ProfilingAction.Profile}, ((DictNode<ProfilingAction>) Root.Instance.ChildrenDict[Os.MacOs]).ChildrenDict.Keys.ToArray());
    }

    /// <summary>
    /// The editor sets each option by the member name its binding gives, and reads an enum option's type
    /// from the node's base type: every option in the tree must satisfy both.
    /// </summary>
    [Fact]
    public void EveryOptionBindsToAMemberOfItsTargetType()
    {
      var options = Walk(Root.Instance).OfType<IValue>().ToList();
      Assert.NotEmpty(options);
      foreach (var option in options)
      {
        foreach (var binding in option.BindTo)
          Assert.True(binding.Key.GetProperty(binding.Value) != null, option.GetType().Name + " -> " + binding.Key.Name + "." + binding.Value);
        if (option is IEnumValue enumValue)
        {
          // The enum type is the first generic argument of the option's direct base type, so an
          // enum option must derive straight from a generic base whose argument is an enum.
          var enumType = option.GetType().BaseType.GetGenericArguments()[0];
          Assert.True(enumType.IsEnum);
          // Enum.Parse throws for a value whose name isn't in the enum type, which fails the test.
          Assert.All(enumValue.Values, v => Enum.Parse(enumType, v.ToString()));
        }
      }
      // StartMode has two more binding sets, one for the API choice and one for "start
      // immediately", and each must name an existing property too.
      foreach (var startMode in Walk(Root.Instance).OfType<StartMode>())
        foreach (var binding in startMode.UseApiBindTo.Concat(startMode.StartImmediatelyBindTo))
          Assert.NotNull(binding.Key.GetProperty(binding.Value));
    }

    private static IEnumerable<Node> Walk(Node node)
    {
      yield return node;
      // A null Children counts as no children, so leaves end the recursion.
      foreach (var child in node.Children ?? new List<Node>())
        foreach (var descendant in Walk(child))
          yield return descendant;
    }
  }
}
