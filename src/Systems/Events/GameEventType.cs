/*
 * Game event kinds for startup, player create and destroy, paint mode, construction, breakage,
 * move-ins and move-outs, trash, goals, golden age and random events.
 */
namespace Game.Systems.Events
{
	public enum GameEventType
	{
		None,
		GameStartedWithoutLoading,
		GameStartedFinishedLoading,
		EntityAfterCreatedByPlayer,
		EntityBeforeDestroyedByPlayer,
		EntityAfterDestroyedByPlayer,
		DefaultModeAfterStarted,
		PaintModeAfterStarted,
		PaintModeCursorMoved,
		PaintModeBeforeEnded,
		EntityConstructionFinish,
		EntityBroken,
		EntityUnbroken,
		ApartmentMoveIn,
		ApartmentMoveOut,
		TrashAdded,
		GoalProgress,
		GoldenAgeChanged,
		RandomEventChanged
	}
}
