using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Systems.Events;
using Game.Util;
using MideTra.Math;

namespace Game.Session.Entities.Components {
    public class SpawnerComponent : BaseComponent {

        /// <summary>
        /// Delay between consecutive visitors, drawn per spawn from the shared "spawners" rng, in
        /// sim seconds.
        /// </summary>
        private static readonly RandomRangeF SPAWN_VARIANCE_SIM_SECONDS = new RandomRangeF(0.5f, 1.5f);

        public SpawnerComponent() {

        }

        public SpawnerConfig config {
            get { return _baseConfig as SpawnerConfig; }
        }
        
        public SpawnerData data {
            get { return _entity.data.spawner; }
        }

        private float updateOffset;

        private Sim.AlarmId spawnAlarm;

        public override void OnAfterEntityAdded(bool loaded) {
            base.OnAfterEntityAdded(loaded);
            _entity.components.sprite.ActivateLayout(LayoutType.Closed);
            // Hash-derived phase keeps spawners with the same period from all firing on the same
            // tick; the modulo keeps the offset below one period.
            updateOffset = entity.components.ident.ConvertIdToHashFloat(654) % config.period;
            spawnAlarm = Game.ctx.clock.ScheduleAlarmRepeating(config.period, updateOffset, OnSpawn);
            Game.ctx.clock.onClockTick.Add(SpawnRoutine);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnVisitorDestroyed);
        }

        public override void OnBeforeEntityRemoved(bool shutdown) {
            base.OnBeforeEntityRemoved(shutdown);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnVisitorDestroyed);
            // Visitors still alive are owned by this spawner and are killed with it; the listener
            // is removed first so those kills are not handled here.
            for (int i = 0; i < data.currentVisitors.Count; i++) {
                Game.ctx.sim.peeps.KillAndRemovePeep(data.currentVisitors[i]);
            }
            data.currentVisitors.Clear();
            Game.ctx.clock.UnscheduleDailyAlarm(ref spawnAlarm);
            Game.ctx.clock.onClockTick.Remove(SpawnRoutine);
        }

        public float ComputeSpawnProbability() {
            float baseProb = config.spawnprob.Evaluate();
            float raincoef = config.raindelta.Evaluate();
            // A zero rain coefficient skips the clamp, so the base probability is returned
            // unclamped.
            if (raincoef != 0) {
                float rain = Game.ctx.backdrop.rain.currentRain;
                // Example: base 0.4, rain 0.5, coefficient -0.6 gives 0.4 - 0.3 = 0.1; the result
                // is clamped to 0..1.
                float rainProb = rain * raincoef;
                return MathUtil.Clamp(baseProb + rainProb, 0f, 1f);
            }
            return baseProb;
        }

        public void OnSpawn() {
            if (data.pendingrequests.Count > 0) {
                _entity.components.sprite.DeactivateLayout(LayoutType.Closed);
                data.isspawning = true;
                // Zero delay makes the next clock tick release the first visitor without waiting.
                data.spawndelay = 0; // hack: do first immediately
            }
        }

        private MideTra.Math.IRandom GetRng() {
            return Game.ctx.sim.player.GetRng("spawners");
        }

        public SpawnRequestResult TryAddSpawnRequest(Sim.VisitorSpawnRequest request) {
            // Requests are refused while a batch is being released, so the pending list only
            // shrinks during spawning.
            if (data.isspawning) {
                return SpawnRequestResult.CurrentlySpawning;
            }
            int capacity = (int)config.capacity.Evaluate();
            if(data.pendingrequests.Count >= capacity) {
                return SpawnRequestResult.NotEnoughCapacity;
            }
            float prob = ComputeSpawnProbability();
            // A draw above the probability fails, so probability 1 always accepts and 0 almost
            // never does.
            if(GetRng().GenerateFloat() > prob) {
                return SpawnRequestResult.FailedProbabilityTest;
            }
            data.pendingrequests.Add(request);
            return SpawnRequestResult.Success;
        }

        public void SpawnRoutine(float lastTime, float curTime) {
            if (data.isspawning) {
                data.spawndelay -= (curTime - lastTime);
                if(data.spawndelay < 0) {
                    // Requests are released last-in first-out.
                    var req = data.pendingrequests.RemoveLast();
                    var vis = Game.ctx.sim.peeps.SpawnVisitor(req.template, _entity.id, req.targetid, config.offsetx / Grid.CELLSIZE.x);
                    data.currentVisitors.Add(vis.id);
                    data.spawndelay = GetRng().Generate(SPAWN_VARIANCE_SIM_SECONDS);
                    if(req.eventid != 0) {
                        vis.data.peep.eventstate.eventid = req.eventid;
                    }
                    Game.ctx.sim.spawners.OnSpawnedVisitor(vis);
                }
                // Checked every tick, so the building closes as soon as the last request is
                // released.
                if(data.pendingrequests.Count == 0) {
                    _entity.components.sprite.ActivateLayout(LayoutType.Closed);
                    data.isspawning = false;
                }
            }
        }

        /// <summary>
        /// Fires for every entity destroyed by the player; ids not in the list are ignored by
        /// Remove.
        /// </summary>
        private void OnVisitorDestroyed(GameEvent gameEvent) {
            data.currentVisitors.Remove(gameEvent.eid);
        }

        public GridPosF GetSpawnPoint() {
            var gridpos = (GridPosF)_entity.components.placement.GetGridPosition();
            gridpos.x += config.offsetx / Grid.CELLSIZE.x;
            return gridpos;
        }

    }
}
