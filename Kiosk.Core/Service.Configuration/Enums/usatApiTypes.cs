/*
 * Two values; Production is zero, so an unset field of this type means Production.
 */
namespace Service.Configuration.Enums
{
    public enum usatApiTypes
    {
        Production,
        Sandbox
    }
}
