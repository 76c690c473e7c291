// Stand-in for the maker's native unit-set id enumeration (elbenor::units UnitsetId): not the maker's code, written from the one caller that passes it.
namespace elbenor.units._bond_enumerators.UnitsetId
{
    public enum UnitsetId
    {
        Default = 0,
    }
}
