using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook for a card's combat damage changed by damageDelta.
    /// </summary>
    internal interface IOnCombatDamageModifiedHandler
    {
        Task OnCombatDamageModified(int cardID, int damageDelta);
    }
}
