/*
 * Rectangle keeps a width and height; Area multiplies them into a local before returning it, and
 * Total sums Area over a sequence through a lambda.
 */
using System.Collections.Generic;
using System.Linq;

namespace Shapes
{
  public class Rectangle
  {
    private readonly double myWidth;
    private readonly double myHeight;

    public Rectangle(double width, double height)
    {
      myWidth = width;
      myHeight = height;
    }

    public double Area()
    {
      var area = myWidth * myHeight;
      return area;
    }

    public static double Total(IEnumerable<Rectangle> rectangles)
    {
      var sum = rectangles.Sum(r => r.Area());
      return sum;
    }
  }
}
