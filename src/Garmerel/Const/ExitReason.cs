/*
 * String codes for why a session ended: unknown, wish, round or killed.
 */
namespace Garmerel.Const
{
   public class ExitReason
   {
      public const string UNKNOWN = "unknown";
      public const string WISH    = "wish";
      public const string ROUND   = "round";
      public const string KILLED  = "killed";
   }
}
