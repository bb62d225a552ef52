/*
 * Extends the act goal contract with the integer ID of one unit card that the goal refers to.
 */
namespace Telmetra.Thronedream.Model.Acts.Goals;

internal interface IDefeatUnitActGoal : IActGoal
{
    int UnitCardID { get; }
}
