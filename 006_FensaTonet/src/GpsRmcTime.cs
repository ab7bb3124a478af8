/*
 * Declares an empty class holding only a parameterless constructor.
 */
namespace FensaTo.net
{
    class GpsRmcTime
    {

        public GpsRmcTime()
        {

        }
    
    }
}
