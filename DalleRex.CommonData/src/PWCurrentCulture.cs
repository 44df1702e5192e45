/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace DalleRex.CommonData
{
    public class PWCurrentCulture
    {
        public PWCurrentCulture()
        {
        }
    }
}
