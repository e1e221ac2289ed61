// Stands in for the InDesign renderer's restart component, which 007's MediaJobEngine.InitiateMediaJobProcess loads for a
// media job whose handler is INDESIGN (<Installed Path>ALServices\Bin\INDESIGNComponent.dll): it leaves the job's ticket in
// <temp>/ArtworkRenderers/InDesign/ (RestartComponent).
namespace Welbeza.MediaProcessors.INDESIGNProcessor
{
    public class INDESIGNComponent : RestartComponent
    {
        public INDESIGNComponent() : base("InDesign")
        {
        }
    }
}
