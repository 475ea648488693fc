/*
 * Builds a weapon from the database entry for a uid and level, choosing the class by the entry's
 * type. Any type other than Vacuum, including Melee, yields a MeleeWeapon.
 */
using Game.Weapons.Weapons;

namespace Game.Weapons.Core
{
    public static class WeaponFactory
    {
        public static IWeapon Create(WeaponContext ctx, Game.Core.Uids.Uid uid, int level)
        {
            var vo = ctx.WeaponsDb.GetWeapon(uid, level);
            switch (vo.type)
            {
                case Db.Weapons.EWeaponType.Vacuum:
                    return new VacuumWeapon(vo);
                case Db.Weapons.EWeaponType.Melee:
                    return new MeleeWeapon(vo);
                default:
                    return new MeleeWeapon(vo);
            }
        }
    }
}
