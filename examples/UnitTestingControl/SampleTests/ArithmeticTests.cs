/*
 * Three xunit facts on integer arithmetic; Divides passes because 7 / 3 truncates to 2.
 */
using Xunit;

namespace SampleTests
{
  public class ArithmeticTests
  {
    [Fact]
    public void Adds() => Assert.Equal(4, 2 + 2);

    [Fact]
    public void Multiplies() => Assert.Equal(6, 2 * 3);

    [Fact]
    public void Divides() => Assert.Equal(2, 7 / 3);
  }
}
