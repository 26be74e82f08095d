/*
 * An item instance: its ItemInfo plus an Amount held as a byte (0 to 255).
 */
using Arcane.Engine.Data.Items;

namespace Arcane.Engine.Game.Items
{
	public interface iItem
	{
        ItemInfo ItemInfo { get; }
        byte Amount { get; }
	}
}
