/*
 * Holds three settable strings: a version, an image URL and an app URL.
 */
namespace ElvoZa
{
    public class AdModel
    {
        public string Version { get; set; }
        public string ImageUrl { get; set; }
        public string AppUrl { get; set; }
    }
}
