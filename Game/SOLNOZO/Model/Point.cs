/*
 * A mutable integer grid coordinate with copying, value comparison, squared distance, addition and
 * scaling, convertible to a Unity Vector2.
 */
using UnityEngine;

namespace SOLNOZO.Model
{
  public class Point
  {
    public int X;
    public int Y;
  
    public Point(int x, int y)
    {
      X = x;
      Y = y;
    }

    public Point(Point original)
    {
      X = original.X;
      Y = original.Y;
    }

    public Vector2 ToVector2()
    {
      return new Vector2(X, Y);
    }

    /// <summary>
    /// Compares by value, because == on this class compares references. Both arguments must be
    /// non-null.
    /// </summary>
    static public bool Compare(Point a, Point b)
    {
      return (a.X == b.X && a.Y == b.Y);
    }

    static public int SquaredDistance(Point a, Point b)
    {
      int xDiff = a.X - b.X;
      int yDiff = a.Y - b.Y;
      // Skips the square root: (0,0) and (3,4) give 25.
      return (xDiff * xDiff) + (yDiff * yDiff);
    }

    public override string ToString()
    {
      return "[" + X + "," + Y + "]";
    }

    static public Point operator+ (Point point1, Point point2)
    { 
      return new Point(point1.X + point2.X, point1.Y + point2.Y);
    }

    /// <summary>
    /// Only the integer-on-the-left form is defined, as in 2 * p.
    /// </summary>
    static public Point operator * (int i, Point point)
    {
      return new Point(point.X * i, point.Y * i);
    }
  }
}
