using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Decides whether a unit's ambient emitter should sound: only during business hours for
    /// workplaces and only while an event space is active, unless the always-play cheat is set.
    /// </summary>
    public class SfxComponent : BaseComponent
    {
		public bool _playAtAllTimesDebug;

		public SfxConfig config { get { return _baseConfig as SfxConfig; } }

		public SfxComponent () {}

		public override void OnAfterEntityAdded (bool loaded)
		{
			base.OnAfterEntityAdded (loaded);
			// The cheat is read once when the entity is added; changing it later affects only
			// entities added afterwards.
			if (Game.serv.globals.settings.cheats.alwaysplaysfx) {
				_playAtAllTimesDebug = true;
			}
		}

		public override void OnBeforeEntityRemoved (bool shutdown)
		{
			_playAtAllTimesDebug = false;
			base.OnBeforeEntityRemoved (shutdown);
		}

		public bool ShouldPlaySfx ()
		{
			if (config.emitter == null) {
				return false;
			}
			if (_entity.components.workplace != null && !_entity.components.workplace.IsDuringBusinessHoursNow () && !_playAtAllTimesDebug) {
				return false;
			}
			if (_entity.components.eventspace != null && _entity.components.eventspace.GetCurrentState () != EventSpaceComponent.State.Active && !_playAtAllTimesDebug) {
				return false;
			}
			return true;
		}
	}
}
