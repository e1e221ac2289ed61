// Stands in for the InDesign renderer component of the artwork producer, which renders an artwork's or format's media job
// with Adobe InDesign (not to be had here): it leaves the job's ticket in <temp>/ArtworkRenderers/InDesign/ (RendererComponent).
namespace Welbeza.MediaProcessors.InDesignProcessor
{
    public class InDesignComponent : RendererComponent
    {
        public InDesignComponent() : base("InDesign")
        {
        }
    }
}
