using Game.Services;
using Game.Session.Entities;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Util;
using UnityEngine;

namespace Game.Session.Sim
{
	/// <summary>
	/// Backdrop monster behaviour.
	/// 
	/// STATE NOTSEEN - monster not seen until the delay elapses without input
	/// STATE WALKING - monster slowly shuffles his way across the backdrop
	/// STATE ESCAPING - player has done something and scared him off
	/// STATE DONE - monster is gone
	/// </summary>
	public class MonsterTracker
	{
		const float DELAY_SECONDS = 600f; //note that there is a modifier after this that affects actual delay time - look at start for details, this is just the backing number
		const string TEMPLATE = "backdrop-monster";

		enum State
		{
			NotSeen,
			Walking,
			Escaping,
			Done
		}

		private float _monsterdelay = DELAY_SECONDS; //not a const because some backdrops shorten it
		/// <summary>
		/// Static, so the state is shared by all trackers and survives Release; once Done the
		/// monster never appears again in this process.
		/// </summary>
		private static State _state;
		private Entity _monster;
		private Rect _bounds;

		//called from the board update
		internal void Update()
		{
			if (_monster == null || _state != State.Walking) return;

			float speed = 50f;

			float delta = Time.deltaTime;
			if (delta > 0)
			{
				var mpos = _monster.components.sprite.GetAnimationPosition();
				mpos.x += speed * delta;
				// Vertical bob from sim time, 0 to 30 units every 2π seconds.
				mpos.y = Mathf.Abs(Mathf.Sin((ctx.clock.elapsedSimSeconds / 2f))) * 30;

				_monster.components.sprite.MoveAnimation(mpos);

				if (mpos.x > _bounds.xMax)
				{
					Destroy();
				}
			}
		}

		public bool CanStart { get { return _state == State.NotSeen; } }

		public void Initialize()
		{
			// Driven by real ticks because idle time is measured on real input, not sim time.
			ctx.clock.onRealTick.Add(OnRealTick);
			_bounds = BoardManager.GenerateBackdropBounds();

			//the CP2 backdrop shows the monster much sooner
			if (ctx.scenario.backdrop == ScenarioDefinition.BackdropStyle.CP2) _monsterdelay /= 20;
		}

		public void Release()
		{
			Destroy(); //kill it so it doesn't get left behind
			ctx.clock.onRealTick.Remove(OnRealTick);
		}

		private void OnRealTick()
		{
			bool elapsed = (serv.input.secondsSinceLastInput >= _monsterdelay);
			if (_state == State.NotSeen)
			{
				if (elapsed) Start();
			}
			//he runs away once the player gives input again
			if (_state == State.Walking && !elapsed)
			{
				Escape();
			}
		}

		public void Start()
		{
			if (_state != State.NotSeen) return;
			_state = State.Walking;
			_monster = ctx.entityman.CreateByName(TEMPLATE, 0);
			_monster.components.sprite.SetScale(3.0f, 3.0f);
			_monster.components.sprite.MoveAnimation(new WorldPos(_bounds.xMin - 1000, 0));
		}

		public void Escape()
		{
			if (_state != State.Walking) return;
			_state = State.Escaping;

			var delaySeconds = 1.0f;
			var tweenTime = 0.5f;

			//make sure once tween starts that we close the eyes to finish
			TimerUtil.RunNextFrame(delegate
			{
				// Both timer callbacks dereference _monster, which Destroy nulls, so each
				// returns early if the monster is already gone.
				if (_monster == null) return;
				_monster.components.sprite.ActivateLayout(LayoutType.Closed);
			});

			TimerUtil.RunAfterTime(delegate
			{
				// Flees to the nearer side as judged by x relative to 0: off the right edge if
				// past 0, otherwise back to the left.
				if (_monster == null) return;
				var toX = _monster.components.sprite.GetAnimationPosition().x > 0 ? _bounds.xMax : _bounds.xMin - 1000;
				LeanTween.moveX(_monster.go, toX, tweenTime).setEase(LeanTweenType.easeInSine);
			},
			delaySeconds);

			//matchup with tween param above
			TimerUtil.RunAfterTime(Destroy, delaySeconds + tweenTime);
		}

		public void Destroy()
		{
			if (_monster != null)
			{
				_state = State.Done;
				ctx.entityman.DestroyEntity(_monster, true);
				_monster = null;
			}
		}

		#region Peripheral Behaviour

		internal void Colorize(Color c)
		{
			if (_monster != null)
			{
				_monster.components.sprite.SetColor(c, false);
			}
		}

		#endregion

	}
}
