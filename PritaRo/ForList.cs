/*
 * Holds a single settable Description text, with a parameterless constructor.
 */
namespace PritaRo
{
    public class ForList
    {
        public string Description { get; set; }

        public ForList()
        { }
    }
}
