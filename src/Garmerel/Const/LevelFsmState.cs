/*
 * State names for the level state machine: initialization, loading, preparation and ready.
 */
namespace Garmerel.Const
{
   public class LevelFsmState
   {
      public const string INITIALIZATION = "Initialization";
      public const string LOADING        = "Loading";
      public const string PREPARATION    = "Preparation";
      public const string READY          = "Ready";
   }
}
