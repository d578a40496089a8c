/*
 * Four values in declaration order, so Production is zero and the default.
 */
namespace Service.Configuration.Enums
{
    public enum talveNoApiTypes
    {
        Production,
        Testing,
        CA_Production,
        CA_Testing
    }
}
