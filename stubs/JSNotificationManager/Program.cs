// Stand-in for the Windows helper that keeps Dalriria's tray icon shown: it exits at once.
namespace JSNotificationManager
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
