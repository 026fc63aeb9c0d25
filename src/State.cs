/*
 * States an entity's Think call returns; Count is how many there are.
 */
namespace PlayWithYourPeas
{
    public enum State
    {
        PATHFINDING = 0,
        PROJECTILE,
        CELEBRATING,
        DEAD,
        DELETE,
        Count
    }
}
