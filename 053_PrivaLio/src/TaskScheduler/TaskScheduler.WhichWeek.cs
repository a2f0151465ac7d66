/*
 * Week choice backed by short and numbered 1 to 5, so a default 0 has no name.
 */
namespace PrivaLio.TaskScheduler
{
    public enum WhichWeek : short
    {
        FirstWeek = 1,
        SecondWeek,        
        ThirdWeek,         
        FourthWeek,        
        LastWeek
    }
}
