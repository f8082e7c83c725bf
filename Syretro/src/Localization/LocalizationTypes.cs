namespace Syretro.Localization
{
    /// <summary>
    /// What a plural-form text counts (LocalisationTypeAttribute.LocaleType).
    /// </summary>
    public enum LocalizationTypes
    {
        File,
        Folder,
        Second,
        Minute
    }
}
