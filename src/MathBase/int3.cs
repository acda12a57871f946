using System;

namespace MathBase
{
  
  /// <summary>
  /// Reference type with public mutable fields. Equality and hashing follow x, y and z, not
  /// identity, so do not change them while the object is a key in a hashed collection.
  /// </summary>
  [Serializable]
  public class int3 : IEquatable<int3>
  {
    public int x;
    public int y;
    public int z;
    
    public int3(int newX, int newY, int newZ)
    {
      x = newX;
      y = newY;
      z = newZ;
    }
    
    public override bool Equals( object p )
    {
      return Equals(p as int3);
    }
    public bool Equals( int3 p )
    {
      if ((Object)p == null)
        return false;
      
      return (x == p.x && y == p.y && z == p.z);
    }
    public override int GetHashCode()
    {
      return (x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode();
    }
    
    public void Set( int newX, int newY, int newZ )
    {
      x = newX;
      y = newY;
      z = newZ;
    }
  }
}
