using System;

namespace MathBase
{
  
  /// <summary>
  /// Reference type with public mutable fields. Equality and hashing follow x and y, not identity,
  /// so do not change them while the object is a key in a hashed collection.
  /// </summary>
  [Serializable]
  public class int2 : IEquatable<int2>
  {
    public int x;
    public int y;
    
    public int2(int newX, int newY)
    {
      x = newX;
      y = newY;
    }
    
    public override bool Equals( object p )
    {
      return Equals(p as int2);
    }
    public bool Equals( int2 p )
    {
      if ((Object)p == null)
        return false;
      
      return (x == p.x && y == p.y);
    }
    public override int GetHashCode()
    {
      return x.GetHashCode() * 397 ^ y.GetHashCode();
    }
    
    public void Set( int newX, int newY )
    {
      x = newX;
      y = newY;
    }
  }
}
