/*
 * Enumerations of setting values that GetValue<T> parses by name, case-insensitively, from a
 * setting string.
 */
namespace Service.Configuration.Enums
{
    public enum themeTypes
    {
        Default,
        Soft,
        Glam,
        TalveNo,
        TALROVEL,
        CybeNor,
        Brisavan,
        CYRABEX,
        Garberex,
        Renmevik
    }

    public enum printerTypes
    {
        None,
        Receipt
    }

    public enum defaultLanguages
    {
        Select,
        English,
        Spanish,
        French
    }
}
