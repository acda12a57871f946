using System;
using System.Collections.Generic;

namespace MathBase
{
  
  /// <summary>
  /// Reference type with a public mutable field. Equality and hashing follow x, not identity, so do
  /// not change x while the object is a key in a hashed collection.
  /// </summary>
  [Serializable]
  public class int1 : IEquatable<int1>
  {
    public int x;
      
    public int1()
    {
      x = 0;
    }
    public int1(int1 value )
    {
      // value must be non-null.
      x = value.x;
    }
    public int1(int newX)
    {
      x = newX;
    }
    
    public override bool Equals( object p )
    {
      if (p == null)
        return false;

      int1 pInt = p as int1;

      // Casting to Object compares references and avoids calling the overloaded == from inside
      // Equals.
      if ((Object)pInt == null)
        return false;

      return (x == pInt.x);
    }
    public bool Equals( int1 p )
    {
      if ((Object)p == null)
        return false;
      
      return (x == p.x);
    }
    public override int GetHashCode()
    {
      return x.GetHashCode();
    }
    
    public void Set( int newX )
    {
      x = newX;
    }
    
    public override string ToString ()
    {
      // Wraps the value in brackets, e.g. 5 gives "[5]".
      return string.Format ("[{0}]", x);
    }
    
    public static int1 operator -(int1 p1, int1 p2)
    {
      return new int1(p1.x - p2.x);
    }
    public static int1 operator +(int1 p1, int1 p2)
    {
      return new int1(p1.x + p2.x);
    }
    public static int1 operator *(int1 p, int scalar)
    {
      return new int1(p.x*scalar);
    }
    public static int1 operator /(int1 p, int scalar) 
    {
      // Integer division truncates toward zero, e.g. -7 / 2 gives -3. A zero scalar throws
      // DivideByZeroException.
      return new int1(p.x / scalar);
    }
    
    public static bool operator ==(int1 p1, int1 p2)
    {
      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(p1, p2))
      {
        return true;
      }

      // If one is null, but not both, return false.
      if (((object)p1 == null) || ((object)p2 == null))
      {
        return false;
      }
      
      return p1.x == p2.x;
    }
    /// <summary>
    /// The overloads taking a plain int do not check for null, so p1 must be non-null.
    /// </summary>
    public static bool operator ==(int1 p1, int p2)
    {
      return p1.x == p2;
    }
     
    public static bool operator !=(int1 p1, int1 p2)
    {
      // If both are null, or both are same instance, return false.
      if (System.Object.ReferenceEquals(p1, p2))
      {
        return false;
      }
      
      // If one is null, but not both, return true.
      if (((object)p1 == null) || ((object)p2 == null))
      {
        return true;
      }
      
      return !(p1.x == p2.x);
    }
    public static bool operator !=(int1 p1, int p2)
    {
      return !(p1.x == p2);
    }
    
    public static bool operator >(int1 p1, int1 p2)
    {
      // A value is never strictly greater than itself, and two nulls are not greater either.
      if (System.Object.ReferenceEquals(p1, p2))
      {
        return false;
      }
      
      // If one is null, but not both, return false.
      if (((object)p1 == null) || ((object)p2 == null))
      {
        return false;
      }
      
      return p1.x > p2.x;
    }
    public static bool operator >(int1 p1, int p2)
    {
      return p1.x > p2;
    }
    
    public static bool operator >=(int1 p1, int1 p2)
    {
      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(p1, p2))
      {
        return true;
      }
      
      // If one is null, but not both, return false.
      if (((object)p1 == null) || ((object)p2 == null))
      {
        return false;
      }
      
      return p1.x >= p2.x;
    }
    public static bool operator >=(int1 p1, int p2)
    {
      return p1.x >= p2;
    }
    
    public static bool operator <(int1 p1, int1 p2)
    {
      if (System.Object.ReferenceEquals(p1, p2))
      {
        return false;
      }
      
      // If one is null, but not both, return false.
      if (((object)p1 == null) || ((object)p2 == null))
      {
        return false;
      }
      
      return p1.x < p2.x;
    }
    public static bool operator <(int1 p1, int p2)
    {
      return p1.x < p2;
    }
    
    /// <summary>
    /// With exactly one null operand, both &gt; and &lt;= give false, so they are not opposites
    /// when null is involved.
    /// </summary>
    public static bool operator <=(int1 p1, int1 p2)
    {
      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(p1, p2))
      {
        return true;
      }
      
      // If one is null, but not both, return false.
      if (((object)p1 == null) || ((object)p2 == null))
      {
        return false;
      }
      
      return p1.x <= p2.x;
    }
    public static bool operator <=(int1 p1, int p2)
    {
      return p1.x <= p2;
    }
    
    public class EqualityComparer_Int1 : EqualityComparer<int1>
    {
      public EqualityComparer_Int1() {}
      
      public override bool Equals( int1 p1, int1 p2 )
      {
        // Goes through operator ==, so two nulls compare equal.
        return p1==p2;
      }
      
      public override int GetHashCode( int1 obj )
      {
        return obj.x.GetHashCode();
      }
    }
  }
}
