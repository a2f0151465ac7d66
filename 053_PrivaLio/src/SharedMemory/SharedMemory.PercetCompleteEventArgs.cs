/*
 * Plain mutable holder for progress percent, status text, and progress-bar range and style.
 */
namespace PrivaLio.SharedMemory
{
    public class PercentCompletedEventArgs
    {
        public int PercentCompleted;
        public string Status;
        public int PB_min;
        public int PB_max;
        public string pbStyle;       
    }
}
