namespace Customizations
{
    /// <summary>
    /// The eight recolorable parts, in the order of HudColors.Names and HudColors' lists.
    /// </summary>
    internal enum HudPart { Ammo, Ring, Bar, BarBack, BarDeplete, Health, Damage, Heal }
}
