/*
 * Kinds of swiped card; Unknown is the default, and StoredValueCard shares StoredValue's value.
 */
namespace Service.Device
{
    public enum CardType
    {
        Unknown,
        Credit,
        StoredValue,
        StoredValueCard = StoredValue
    }
}
