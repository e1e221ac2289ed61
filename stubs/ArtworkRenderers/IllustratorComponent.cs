// Stands in for the Illustrator renderer component of the artwork producer, which renders an artwork's or format's media job
// with Adobe Illustrator (not to be had here): it leaves the job's ticket in <temp>/ArtworkRenderers/Illustrator/ (RendererComponent).
namespace Welbeza.MediaProcessors.IllustratorProcessor
{
    public class IllustratorComponent : RendererComponent
    {
        public IllustratorComponent() : base("Illustrator")
        {
        }
    }
}
