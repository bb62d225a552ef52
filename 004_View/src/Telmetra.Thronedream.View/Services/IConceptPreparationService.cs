namespace Telmetra.Thronedream.View.Services
{
    public interface IConceptPreparationService
    {
    }
}
