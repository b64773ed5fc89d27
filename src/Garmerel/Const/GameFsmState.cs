/*
 * State names for the top-level state machine, one per scene: loading, menu and game.
 */
namespace Garmerel.Const
{
   public class GameFsmState
   {
      public const string LOAD_SCENE = "LoadScene";
      public const string MENU_SCENE = "MenuScene";
      public const string GAME_SCENE = "GameScene";
   }
}
