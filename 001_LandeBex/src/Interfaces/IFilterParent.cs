using LandeBex.Models;

namespace LandeBex.Interfaces
{
    /// <summary>
    /// The owner of Filter objects: hands out and takes back the device's IIR filter slots and
    /// forwards the filters' messages.
    /// </summary>
    public interface IFilterParent
    {
        int getIIRFilterNumber();
        void freeIIRNumber(Filter filter);
        int numberOfUnusedIIRFilters();
        int getSamplingRate();
        void sendMessage(Message message);
        Channel getChannel();
    }
}
