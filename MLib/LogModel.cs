/*
 * One log row: a time text and its message, as bindable properties.
 */
namespace MLib
{
    public class LogModel
    {
        public string Time { get; set; }
        public string Content { get; set; }
    }
}
