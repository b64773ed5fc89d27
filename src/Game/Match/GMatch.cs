/*
 * Shared match state: the LevelController assigned by LevelFsm, and the game mode.
 */
using Game.Level;
using Game.Match;
using Game.User;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Match
{
    public class GMatch : FastSingleton<GMatch>
    {
        public LevelController levelController;

        public EGameMode gameMode;
    }
}
