/*
 * Describes a goal parameter as a float value paired with variant and description text.
 */
namespace Telmetra.Thronedream.Model.Acts;

internal interface IActGoalParam
{
    float Value { get; }
    string Variant { get; }
    string Description { get; }
}
