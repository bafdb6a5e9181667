/*
 * Holds a name paired with an integer minute value.
 */
namespace Atd1Agent.Views
{
    public class StopTime
    {
        public string Name { get; set; }

        public int Minute { get; set; }
    }
}
