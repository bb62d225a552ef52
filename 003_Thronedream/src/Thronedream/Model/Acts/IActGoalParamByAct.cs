/*
 * Adds an integer act number to a goal parameter's value, variant and description.
 */
namespace Telmetra.Thronedream.Model.Acts;

internal interface IActGoalParamByAct : IActGoalParam
{
    int ActNumber { get; }
}
