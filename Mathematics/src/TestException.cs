/*
 * Raises exceptions for failed checks; message lines are marked ■ for the name, ■E for expected
 * and ■A for actual.
 */
using System;

namespace Mathematics
{
  internal class TestException : Exception
  {
    /// <summary>
    /// Because the constructor is private, only the static Throw methods can create instances.
    /// </summary>
    private TestException(string message)
      : base(message)
    {
    }

    public static void Throw(string name, string excpected, string actual)
    {
      throw new TestException("\n■ " + name + "\n■E " + excpected + "\n■A " + actual);
    }

    public static void Throw(string text)
    {
      throw new TestException("\n■ " + text);
    }
  }
}
