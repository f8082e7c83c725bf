namespace Syretro.Localization
{
    /// <summary>
    /// The plural rules PluralRule.GetPluralForm applies, by their rule numbers.
    /// </summary>
    public enum PluralForms
    {
        CMPluralRuleUnknown,
        CMPluralRule0,
        CMPluralRule1,
        CMPluralRule2,
        CMPluralRule7,
        CMPluralRule9
    }
}
