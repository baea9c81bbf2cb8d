/*
 * Holds an integer order with title and content strings; nothing here sorts them.
 */
namespace DorroVel.GMR.Dto
{
    public class TipDto
    {
        public int Order { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }
}
