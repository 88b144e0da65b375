/*
 * Keys for a command property bag, with ActionedFrom as the only member.
 */
namespace Velnelor.Desktop.Core.CommandProcessor;

public enum BagPropertyName
{
    ActionedFrom,
}
