/*
 * Constants for shared prefs: a version string, a name prefix and a file extension.
 */
namespace Garmerel.Const
{
   public class SharedPrefs
   {
      public const string VERSION = "100";
      public const string PREFIX = "Neon_";
      public const string EXTENSION = ".id";
   }
}
