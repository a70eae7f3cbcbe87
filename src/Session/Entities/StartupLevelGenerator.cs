using System;
using System.Collections.Generic;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Systems.Events;
using Game.UI.Session;

namespace Game.Session.Entities
{
    public class StartupLevelGenerator : BaseManager
    {
        public StartupLevelGenerator()
        {
        }

        /// <summary>
        /// Materials, the board and the HUD must be set up before this manager starts.
        /// </summary>
        public override List<Type> GetManagerDependencies()
        {
            var r = new List<Type>();
            r.Add(typeof(MaterialManager));
            r.Add(typeof(BoardManager));
            r.Add(typeof(HUDManager));
            return r;
        }

        public override void Initialize( SessionContext ctx )
        {
            base.Initialize(ctx);

            // Runs only for a fresh game; a loaded save keeps its own board.
            Game.ctx.events.AddListener(
                GameEventType.GameStartedWithoutLoading,
                InitNewGameBoard
            );
        }

        public override void Release()
        {
            Game.ctx.events.RemoveListener(
                GameEventType.GameStartedWithoutLoading,
                InitNewGameBoard
            );
            
            base.Release();
        }
        
        /// <summary>
        /// Lays a starting floor of two rows, y 0 and -1, each running x -9 to 7 (17 cells), then
        /// places the first structures on it.
        /// </summary>
        private void InitNewGameBoard( GameEvent gev )
        {
            for (int y = 0; y >= -1; y--)
            {
                for (int x = -9; x < 8; x++)
                {
                    Game.ctx.board.grid.AddFloor(new GridPos(x, y), true, FloorType.Default);
                }    
            }
            
            // The stairs sit on the leftmost floor cell of the lower row.
            var stairsgp = new GridPos(-9, -1);
            var stairsrecord = "path-stairs";
            var stairsent = Game.ctx.board.CreateEntity(stairsrecord, stairsgp, true);
            stairsent.components.placement.StartBuilding(true);
            // Each placement sends the same event as a player build, so listeners treat these
            // structures like placed ones.
            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, stairsent.id, stairsgp);

            var supportgp = new GridPos(-5, -1);
            var supportrecord = "support-construction";
            var supportent = Game.ctx.board.CreateEntity(supportrecord, supportgp, true);
            supportent.components.placement.StartBuilding(true);
            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, supportent.id, supportgp);
            
            var electricmeter_gp = new GridPos(6, -1);
            var electricmeter_record = "closet-powermeter-l1";
            var electricmeter_ent = Game.ctx.board.CreateEntity(electricmeter_record, electricmeter_gp, true);
            electricmeter_ent.components.placement.StartBuilding(true);
            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, electricmeter_ent.id, electricmeter_gp);
            
            // The electrical closet goes on the upper row, on the rightmost cell, x 7.
            var electrical_breaker_gp = new GridPos(7, 0);
            var electrical_breaker_record = "closet-electrical";
            var electrical_breaker_ent = Game.ctx.board.CreateEntity(electrical_breaker_record, electrical_breaker_gp, true);
            electrical_breaker_ent.components.placement.StartBuilding(true);
            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, electrical_breaker_ent.id, electrical_breaker_gp);

            // The bus stop is placed from the map's left edge, not on the laid floor, so it
            // follows the map size.
            var start_spawner_gp = new GridPos(Game.ctx.board.grid.mapleft + 1, 0);
            var start_spawner_record = "spawner-busstop";
            var start_spawner_ent = Game.ctx.board.CreateEntity(start_spawner_record, start_spawner_gp, true);
            start_spawner_ent.components.placement.StartBuilding(true);
            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, start_spawner_ent.id, start_spawner_gp);
        }
    }
}
