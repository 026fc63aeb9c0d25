/*
 * Keeps an entity happy for a set time, then hands it to pathfinding; the first instance reads the
 * duration from the game settings and all later ones reuse it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas
{
	public class Celebration : StateBase
	{
		private float mTimeRemaining = 1.0f;

		private static bool s_bInitialized = false;
		private static float kCelebrationTime;

		public Celebration(PeasGame game, Entity entity) :
			base(game, entity)
		{
			if(!s_bInitialized)
			{
				kCelebrationTime = game.GetSetting("celebrating","celebration_time").GetValueAsFloat();

				s_bInitialized = true;
			}

			// Each instance counts down its own copy.
			mTimeRemaining =kCelebrationTime;
		}

		public override State Think(float elapsedSeconds)
		{
			mEntity.EmotionalState = Entity.Emotion.HAPPY;
			mTimeRemaining -= elapsedSeconds;
			if (mTimeRemaining <= 0.0f)
			{
				return State.PATHFINDING;
			}
			else
			{
				return State.CELEBRATING;
			}
		}
	}

}
