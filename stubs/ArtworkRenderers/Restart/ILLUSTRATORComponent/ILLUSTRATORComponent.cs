// Stands in for the Illustrator renderer's restart component, which 007's MediaJobEngine.InitiateMediaJobProcess loads for a
// media job whose handler is ILLUSTRATOR (<Installed Path>ALServices\Bin\ILLUSTRATORComponent.dll): it leaves the job's ticket in
// <temp>/ArtworkRenderers/Illustrator/ (RestartComponent).
namespace Welbeza.MediaProcessors.ILLUSTRATORProcessor
{
    public class ILLUSTRATORComponent : RestartComponent
    {
        public ILLUSTRATORComponent() : base("Illustrator")
        {
        }
    }
}
