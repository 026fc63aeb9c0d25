namespace PlayWithYourPeas
{
    /// <summary>
    /// One of an entity's behaviours. Think runs it for a frame and returns the State the entity
    /// goes on in.
    /// </summary>
    public abstract class StateBase
    {
        protected PeasGame mGame;
        protected Entity mEntity;

        public StateBase(PeasGame game, Entity entity)
        {
            mGame = game;
            mEntity = entity;
        }

        public abstract State Think(float elapsedSeconds);
    }
}
