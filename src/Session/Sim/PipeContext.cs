using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.UI.Session;
using Game.Services;
using UnityEngine;

namespace Game.Session.Sim
{
  public class PipeContext : MonoBehaviour
  {  
    public RangeType type;
    public bool infraconnected;
  }
}
