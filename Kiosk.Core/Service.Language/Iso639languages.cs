/*
 * Lists the language codes the UI can switch to and a set of email domains, each tagged with its
 * domain text. An extension returns any enum value's Description text and falls back to the
 * value's name when there is none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Service.Language
{
    public enum Iso639languages
    {
        /// <summary>
        /// LanguageService lower-cases these names (en_US becomes en_us) and matches them against
        /// loaded codes; a neutral name such as en falls back to a loaded en_* code.
        /// </summary>
        en_US,
        es_ES,
        fr_FR,
        en,
        es,
        fr
    }

    public enum EmailAddressTypes
    {
        [Description("gmail.com")]
        gmail,
        [Description("yahoo.com")]
        yahoo,
        [Description("hotmail.com")]
        hotmail,
        [Description("outlook.com")]
        outlook,
        [Description("icloud.com")]
        icloud,
        [Description("aol.com")]
        aol
    }

    public static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            // A value that is no named member, such as (EmailAddressTypes)9, has ToString() "9",
            // so GetField returns null and the method returns "9".
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
