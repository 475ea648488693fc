/*
 * Lets any object take a float amount of damage without exposing its health.
 */
namespace Game.Core.Interfaces
{
    public interface IDamageable
    {
        void TakeDamage(float damage);
    }
}
