/*
 * Occasions for freeing memory: pause, suspension, checkpoint or update.
 */
namespace Welbelor.Platform
{
    public enum MemoryFreeType
    {
        Pause,
        Suspended,
        Checkpoint,
        Update
    }
}
