/*
 * Stores players keyed by Uid; only the player given to the constructor is added, and GetPlayer
 * returns null for any other id.
 */
using System.Collections.Generic;
using Game.Characters.Player;
using Game.Characters.Interfaces;
using Game.Core.Uids;

namespace Game.AI
{
  public sealed class PlayersManager
  {
    private readonly Dictionary<Uid, IPlayer> _players = new();


    public PlayersManager(PlayerController player)
    {
      _players.Add(player.Uid, player);
    }

    public IPlayer GetPlayer(Uid id)
    {
      return _players.GetValueOrDefault(id);
    }
    
  }
}
